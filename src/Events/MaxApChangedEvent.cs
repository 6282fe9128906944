/*
 * Payload for a change to the action point maximum, carrying the new maximum but not the old one.
 */
namespace Events
{
    public struct MaxApChangedEvent
    {
        private int _newActionPointMax;

        public int NewActionPointMax => _newActionPointMax;

        public MaxApChangedEvent(int newActionPointMax)
        {
            _newActionPointMax = newActionPointMax;
        }
    }
}

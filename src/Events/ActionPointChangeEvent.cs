/*
 * Immutable event payload carrying one action point count, set only through its constructor.
 */
namespace Events
{
    public struct ActionPointChangeEvent
    {
        private int _currentActionPoints;
        public int CurrentActionPoints => _currentActionPoints;

        public ActionPointChangeEvent(int actionPoints)
        {
            _currentActionPoints = actionPoints;
        }
    }
}

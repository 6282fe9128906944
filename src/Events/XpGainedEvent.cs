/*
 * Payload for gained experience, carrying both the amount just gained and the resulting total.
 */
namespace Events
{
    public struct XpGainedEvent
    {
        private int _amount;
        private int _totalXp;

        public int Amount => _amount;
        public int TotalXp => _totalXp;

        public XpGainedEvent(int amount, int totalXp)
        {
            _amount = amount;
            _totalXp = totalXp;
        }
    }
}

/*
 * Plain data holding the integer figures of one run's experience transfer.
 */
namespace Game.Experience
{
    public struct RunExperienceTransfer
    {
        public int Tier;
        public int PrestigeLevel;
        public int BaseXp;
        public int Percent;
        public int TransferredXp;
    }
}

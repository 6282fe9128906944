using System;
namespace Guild
{
    [Serializable]
    public class GuildState
    {
        /// <summary>
        /// Kept at or below the experience table's MaxLevel by AddExperience.
        /// </summary>
        public int Level; // Current guild level
        /// <summary>
        /// Carry-over left after every affordable level-up has been taken.
        /// </summary>
        public int CurrentXp; // XP progress into the current level
    }
}

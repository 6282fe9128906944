using System;
using Player;
using UnityEngine;

namespace Cards.Shelves.Conditions
{
    /// <summary>
    /// Unlocked once the guild reaches a given level of prestige.
    /// </summary>
    [Serializable]
    public class LibraryShelfUnlockGuildLevel : LibraryShelfUnlockCondition
    {
        private const string DescriptionKey = "ui_library_condition_prestige";

        /// <summary>
        /// Min(1) applies only in the inspector; the constructor stores whatever value it is given.
        /// </summary>
        [SerializeField, Min(1)] private int _minimumLevel = 1;

        /// <summary>The prestige level the guild must reach.</summary>
        public int MinimumLevel => _minimumLevel;

        #region Construction

        /// <summary>Parameterless constructor for the Unity serializer.</summary>
        public LibraryShelfUnlockGuildLevel() { }

        /// <summary>Builds the requirement for a given prestige level.</summary>
        /// <param name="minimumLevel">The prestige level the guild must reach.</param>
        public LibraryShelfUnlockGuildLevel(int minimumLevel)
        {
            _minimumLevel = minimumLevel;
        }

        #endregion

        public override bool IsMet(AccountData accountData)
        {
            // A null account is never treated as meeting the level.
            return accountData != null && accountData.GuildLevel >= _minimumLevel;
        }

        public override string Describe()
        {
            return Managers.GlobalManager.LocalizationManager
                .GetLocalizedStringOrDefault(DescriptionKey, "tot_amount", _minimumLevel, 0);
        }

        public override string ToString() => $"guild level {_minimumLevel}";
    }
}

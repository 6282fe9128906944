using System;
using System.Collections.Generic;
using Cards.Shelves.Conditions;
using Enums;
using Player;
using UnityEngine;

namespace Cards.Shelves
{
    /// <summary>
    /// An investigation shelf of the card library: a named group of cards, the condition that unlocks
    /// it, and the price of researching and upgrading them.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/Library Shelf")]
    public class LibraryShelfDefinition : ScriptableObject
    {
        [SerializeField] private LibraryShelfId _id;
        [SerializeField] private string _nameKey;
        [Tooltip("Shown on the shelf's row in the Library and on the quest reward row. Optional.")]
        [SerializeField] private Sprite _icon;

        public LibraryShelfId Id => _id;

        /// <summary>Localization key of the shelf's name.</summary>
        public string NameKey => _nameKey;

        /// <summary>
        /// The shelf's icon, or null when none is set.
        /// </summary>
        public Sprite Icon => _icon;

        #region Research

        [Header("Research")]
        [SerializeField] private LibraryCost _randomResearchCost = new LibraryCost();

        [Tooltip("One cost for every card of the shelf; a card may set its own instead.")]
        [SerializeField] private LibraryCost _targetedResearchCost = new LibraryCost();

        /// <summary>Price of random research of this shelf — researching a card found by chance.</summary>
        public LibraryCost RandomResearchCost => _randomResearchCost;

        /// <summary>Price of targeted research of any card of this shelf — aiming at a specific one.</summary>
        public LibraryCost TargetedResearchCost => _targetedResearchCost;

        #endregion

        #region Upgrade

        [Header("Upgrade (data only: nothing spends it yet)")]
        [Tooltip("Element 0 is the cost of reaching level 1, element 1 of level 2, and so on.")]
        [SerializeField] private List<LibraryCost> _upgradeCostPerLevel = new List<LibraryCost>();

        /// <summary>Cost of upgrading a card of this shelf, one entry per level.</summary>
        public IReadOnlyList<LibraryCost> UpgradeCostPerLevel => _upgradeCostPerLevel;

        /// <summary>The cost of reaching <paramref name="level"/> (1-based), or null when there is no such level.</summary>
        public LibraryCost GetUpgradeCost(int level)
        {
            // Levels start at 1, so level 1 reads element 0; level 0 or any level past the list
            // returns null.
            int index = level - 1;
            if (index < 0 || index >= _upgradeCostPerLevel.Count)
                return null;
            return _upgradeCostPerLevel[index];
        }

        #endregion

        #region Unlock

        [Header("Unlock")]
        [Tooltip("Every condition must hold. None: the shelf is unlocked on every account.")]
        [SerializeReference] private List<LibraryShelfUnlockCondition> _unlockConditions = new List<LibraryShelfUnlockCondition>();

        /// <summary>The conditions that unlock the shelf.</summary>
        public IReadOnlyList<LibraryShelfUnlockCondition> UnlockConditions => _unlockConditions;

        /// <summary>True when the account meets every one of the shelf's conditions.</summary>
        public bool ConditionsMet(AccountData accountData)
        {
            // An empty list passes, which opens the shelf on every account; null entries are
            // skipped rather than treated as failing.
            foreach (LibraryShelfUnlockCondition condition in _unlockConditions)
            {
                if (condition != null && !condition.IsMet(accountData))
                    return false;
            }
            return true;
        }

        /// <summary>True when completing the given quest is one of the shelf's conditions.</summary>
        public bool IsOpenedBy(string questId)
        {
            foreach (LibraryShelfUnlockCondition condition in _unlockConditions)
            {
                // Used to link a quest to the shelves it opens, e.g. to show them as a reward; it
                // does not say whether the shelf is already open.
                if (condition != null && condition.NamesQuest(questId))
                    return true;
            }
            return false;
        }

        #endregion

        #region Cards

        [Header("Cards")]
        [SerializeField] private List<CardId> _cards = new List<CardId>();

        /// <summary>The cards of the shelf, all heroes; the researcher filters by the hero a research is for.</summary>
        public IReadOnlyList<CardId> Cards => _cards;

        #endregion
    }
}

/*
 * Serializable data for one upgrade level, exposed through read-only views: parameter
 * modifications, feature activations, a description line key, a cost and purchase requirements.
 * Levels can also be built in code through Create, which fills only the modifications, features
 * and description key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Shelves;
using Cards.Shelves.Conditions;
using Player;
using UnityEngine;

namespace Cards.Upgrades
{
    // One level of a card's upgrade path.
    //
    // A level names the parameters it moves, the features it enables and an
    // optional description line, along with its cost and purchase requirements.
    [Serializable]
    public class CardUpgradeLevel
    {
        [SerializeField] private List<CardParameterModification> _modifications = new();
        [SerializeField] private List<CardFeatureActivation> _features = new();

        [Tooltip("Optional. A line added to the card's text from this level on; it may print the card's parameters.")]
        [SerializeField] private string _descriptionLineKey;

        [Tooltip("Left empty, the shelf's cost for this level applies.")]
        [SerializeField] private LibraryCost _cost = new();

        [Tooltip("Every requirement must hold for this level to be bought. Asked each time, never latched.")]
        [SerializeReference] private List<LibraryShelfUnlockCondition> _requirements = new();

        public IReadOnlyList<CardParameterModification> Modifications => _modifications;
        public IReadOnlyList<CardFeatureActivation> Features => _features;
        public string DescriptionLineKey => _descriptionLineKey;
        public LibraryCost Cost => _cost;
        public IReadOnlyList<LibraryShelfUnlockCondition> Requirements => _requirements;

        /// <summary>
        /// Only content counts toward emptiness: null lists count as empty, and cost and
        /// requirements are ignored.
        /// </summary>
        public bool IsEmpty =>
            (_modifications == null || _modifications.Count == 0) &&
            (_features == null || _features.Count == 0) &&
            string.IsNullOrEmpty(_descriptionLineKey);

        // Whether every requirement of the level holds, asked on each call and never latched.
        public bool RequirementsMet(AccountData accountData)
        {
            // A null list means there are no requirements, so the level can be bought.
            if (_requirements == null)
                return true;

            foreach (var requirement in _requirements)
            {
                // Null entries are skipped, and the first requirement that fails returns false
                // without asking the rest.
                if (requirement != null && !requirement.IsMet(accountData))
                    return false;
            }

            return true;
        }

        public static CardUpgradeLevel Create(
            IEnumerable<CardParameterModification> modifications,
            IEnumerable<CardFeatureActivation> features,
            string descriptionLineKey)
        {
            // Null sequences leave their lists empty, and cost and requirements keep their
            // defaults; for example, Create(null, features, null) gives a level that holds only
            // those features and no description key.
            var level = new CardUpgradeLevel
            {
                _descriptionLineKey = descriptionLineKey
            };
            if (modifications != null)
                level._modifications.AddRange(modifications);
            if (features != null)
                level._features.AddRange(features);
            return level;
        }
    }
}

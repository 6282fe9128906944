/*
 * Combat spell that adds a configured buff to the target encounter's BuffManager, together with
 * the setup data and the id of the card that caused it. It is also a card feature target. Its
 * supported features are read from attributes on the buff behaviour's type, and enabling a feature
 * forwards it to the buff setup data, so upgrades change the buff before it is applied.
 */
using System;
using System.Collections.Generic;
using Buffs;
using Buffs.BuffBehaviours;
using Cards;
using Cards.Upgrades;
using Encounters;
using Enums;
using UnityEngine;

namespace CombatSpells
{
    public class CombatSpellApplyBuff : CombatSpell, ICardFeatureTarget
    {
        [SerializeField]
        protected BuffBehaviour _buffBehaviour;

        [SerializeField]
        protected BuffSetupData _buffSetupData;

        /// <summary>
        /// The set is empty when either the behaviour or the setup data is unassigned, so no
        /// feature is ever enabled against a missing setup object.
        /// </summary>
        public IReadOnlyCollection<CardFeature> SupportedFeatures =>
            _buffBehaviour != null && _buffSetupData != null
                ? SupportsCardFeatureAttribute.Of(_buffBehaviour.GetType())
                : Array.Empty<CardFeature>();

        public void EnableFeature(CardFeature feature)
        {
            _buffSetupData.EnableFeature(feature);
        }

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return true;
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat encounterControllerCombat)
        {
            // The event prefab is spawned before the buff is added, so the effect still shows even
            // when the BuffManager lookup on the target fails afterwards.
            SpawnEventPrefab(encounterControllerCombat);
            encounterControllerCombat.GetComponent<BuffManager>()
                .AddBuff(_buffBehaviour, _buffSetupData, SourceCardId(cardController));
        }

        /// <summary>
        /// Resolves the card a cast buff attributes its end-of-life warnings to: the card instance
        /// when available, otherwise the definition of the spell's own card asset.
        /// </summary>
        private CardId SourceCardId(Card cardController)
        {
            if (cardController != null && cardController.Definition != null)
            {
                return cardController.Definition.CardId;
            }

            // If this object has no CardDefinition either, the buff is attributed to CardId.NONE.
            return TryGetComponent(out CardDefinition cardDefinition)
                ? cardDefinition.CardId
                : CardId.NONE;
        }
    }
}

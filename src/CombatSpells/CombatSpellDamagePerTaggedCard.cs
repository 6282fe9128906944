/*
 * Combat spell whose damage grows with the number of cards carrying _countedTag that the combat
 * controller counts for the current engagement. The cast card adds one more when it carries that
 * tag itself. The same calculation feeds the card text: outside a live preview the text shows the
 * per-card rate, and during combat it shows the live total.
 */
using Cards;
using Cards.Upgrades;
using Combat;
using Encounters;
using Enums;
using Events;
using Managers;
using UnityEngine;

namespace CombatSpells
{
    public class CombatSpellDamagePerTaggedCard : CombatSpell
    {
        [SerializeField]
        private DamageTypeEnum _damageType = DamageTypeEnum.PHYSICAL;

        [SerializeField]
        private CardTagEnum _countedTag = CardTagEnum.COMBO;

        [SerializeField]
        [CardParameter("damage_per_card", "ui_card_parameter_damage_per_card", 1)]
        private int _damagePerCard = 1;

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return true;
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat combatController)
        {
            // A null card is treated as untagged, so it adds nothing to the count.
            int damageAmount = GetDamageAmount(cardController != null ? cardController.CardTag : CardTagEnum.NONE);
            SpawnEventPrefab(combatController);
            GlobalManager.CombatController.InflictDamage(combatController,
                new Combat.Damage(_damageType, damageAmount, DamageEventSourceEnum.CARDS, null));
        }

        public override bool TryGetDescriptionVariable(bool useLiveValue,
            out CardDescriptionVariable descriptionVariable)
        {
            // Static text (useLiveValue false) shows only the per-card rate, for example 1, not a
            // total.
            if (!useLiveValue)
            {
                descriptionVariable = new CardDescriptionVariable("spell_damage", _damagePerCard);
                return true;
            }

            // Live values are only computed during an ongoing combat; otherwise false tells the
            // caller there is no live value to show.
            if (GlobalManager.CombatController == null || !GlobalManager.CombatController.CombatIsOngoing)
            {
                descriptionVariable = default;
                return false;
            }

            // The live preview reads tags from the CardDefinition on this object, because no Card
            // instance is passed in here.
            CardDefinition cardDefinition = GetComponent<CardDefinition>();
            descriptionVariable = new CardDescriptionVariable("spell_damage",
                GetDamageAmount(cardDefinition != null ? cardDefinition.CardTag : CardTagEnum.NONE));
            return true;
        }

        private int GetDamageAmount(CardTagEnum ownTags)
        {
            int taggedCardCount = GlobalManager.CombatController.EngagementCardCount(_countedTag);
            // The test is bitwise because tags are flags, so any overlap with _countedTag counts
            // the card itself. Example: with 3 counted cards in the engagement, a COMBO-tagged
            // card and 2 damage per card, the result is 2*(3+1) = 8.
            if ((ownTags & _countedTag) != 0)
            {
                taggedCardCount++;
            }

            return _damagePerCard * taggedCardCount;
        }
    }
}

/*
 * Card definition of type PLAYER_SPELL that holds the spell; its description variable comes from
 * that spell, as a live value or not, as asked.
 */
using PlayerSpells;
using UnityEngine;

namespace Cards
{
    public class PlayerSpellCardDefinition : CardDefinition
    {
        [SerializeField] private PlayerSpell _playerSpell;

        public override Enums.CardTypeEnum CardType => Enums.CardTypeEnum.PLAYER_SPELL;
        public PlayerSpell PlayerSpell => _playerSpell;

        public override bool TryGetDescriptionVariable(bool useLiveValue, out CardDescriptionVariable descriptionVariable)
        {
            if (_playerSpell == null)
            {
                // With no spell there is no variable, and the out value is left at its default.
                descriptionVariable = default;
                return false;
            }

            return _playerSpell.TryGetDescriptionVariable(useLiveValue, out descriptionVariable);
        }
    }
}

/*
 * Card that casts the player spell taken from its definition.
 */
using PlayerSpells;
using UnityEngine;

namespace Cards
{
    public class PlayerSpellCard : Card
    {
        [SerializeField] private PlayerSpell _playerSpell;

        public override void SetupByDefinition(CardDefinition definition)
        {
            base.SetupByDefinition(definition);

            var playerSpellCardDefinition = definition as PlayerSpellCardDefinition;
            _playerSpell = playerSpellCardDefinition.PlayerSpell;
        }

        public override bool CanBePlayed()
        {
            // Without a spell the card cannot be played; otherwise the spell decides whether it
            // can be cast.
            if (_playerSpell == null) return false;
            return _playerSpell.CanBeCasted();
        }

        public void Play()
        {
            _playerSpell.Cast();
        }
    }
}

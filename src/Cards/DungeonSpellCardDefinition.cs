using DungeonSpells;
using Enums;
using UnityEngine;

namespace Cards
{
    public class DungeonSpellCardDefinition : CardDefinition
    {
        [SerializeField] private DungeonSpell _dungeonSpell = null;

        public override CardTypeEnum CardType => CardTypeEnum.DUNGEON_SPELL;
        public DungeonSpell DungeonSpell => _dungeonSpell;

        /// <summary>
        /// Only warns in the editor. Nothing changes the flag at runtime.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            // A tile interaction card does nothing at add time — the handler
            // consumes it only once a tile is chosen, so canceling must leave
            // it in hand, and canceling the handler consumes nothing either.
            if (_consumeOnPlay && _dungeonSpell is DungeonSpellTileInteraction)
                Debug.LogWarning($"{name}: a tile interaction card must not be consumed on play, or cancelling it loses the card.", this);
        }
    }
}

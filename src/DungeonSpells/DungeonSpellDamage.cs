/*
 * Dungeon spell that hits every encounter on the chosen tile with the same fixed damage of one
 * configured type, marked as card damage. It accepts any tile.
 */
using Combat;
using Cards.Upgrades;
using DungeonTiles;
using Encounters;
using Enums;
using Events;
using UnityEngine;

namespace DungeonSpells
{
    public class DungeonSpellDamage : DungeonSpell
    {
        [SerializeField]
        private DamageTypeEnum _damageType;

        [SerializeField]
        [CardParameter("damage", "ui_card_parameter_damage")]
        private int _damage;

        public override bool CanBeCasted(DungeonTileController dungeonTileController)
        {
            return true;
        }

        public override void Cast(DungeonTileController dungeonTileController)
        {
            SpawnEventPrefab(dungeonTileController);
            Debug.Log(
                $"DungeonSpellDamage.Cast: Inflicting {_damage} {_damageType} damage to all encounters on tile {dungeonTileController.Position} Count: {dungeonTileController.GetEncounterControllers().Count}");
            // Every encounter takes the full _damage with no splitting; for example, 3 encounters
            // and 5 damage means 5 each. An empty tile only produces the event prefab and the log
            // line.
            foreach (EncounterController encounterController in dungeonTileController.GetEncounterControllers())
            {
                encounterController.InflictDamage(new Damage(_damageType, _damage, DamageEventSourceEnum.CARDS, null));
            }
        }
    }
}

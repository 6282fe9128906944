/*
 * Card view for a dungeon spell: setup takes the spell from the definition and gives it this card,
 * and both casting and the cast check defer to it for a chosen tile.
 */
using DungeonSpells;
using UnityEngine;

namespace Cards
{
    public class DungeonSpellCard : Card
    {
        [SerializeField] private DungeonSpell _dungeonSpell = null;

        public override void SetupByDefinition(CardDefinition definition)
        {
            base.SetupByDefinition(definition);
            DungeonSpellCardDefinition dungeonSpellCardDefinition = definition as DungeonSpellCardDefinition;
            _dungeonSpell = dungeonSpellCardDefinition.DungeonSpell;
            _dungeonSpell.SetCardController(this);
        }

        public override bool CanBePlayed()
        {
            // Always playable; whether it can be used rests on CanBeCasted for the target tile.
            return true;
        }

        public bool CanBeCasted(DungeonTiles.DungeonTileController dungeonTileController)
        {
            return _dungeonSpell.CanBeCasted(dungeonTileController);
        }

        public void Play(DungeonTiles.DungeonTileController dungeonTileController)
        {
            _dungeonSpell.Cast(dungeonTileController);
        }
    }
}

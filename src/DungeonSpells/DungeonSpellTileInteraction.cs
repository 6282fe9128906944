/*
 * Dungeon spell that passes the chosen tile to the global tile interaction manager, together with
 * its configured interaction and its owning card. Deciding whether a tile is accepted is left to
 * that interaction.
 */
using DungeonTileInteractions;
using Managers;
using UnityEngine;

namespace DungeonSpells
{
    public class DungeonSpellTileInteraction : DungeonSpell
    {
        [SerializeField]
        private DungeonTileInteraction _dungeonTileInteraction;

        public override bool CanBeCasted(DungeonTiles.DungeonTileController dungeonTileController)
        {
            // With no interaction assigned, every tile is accepted.
            return _dungeonTileInteraction == null
                   || _dungeonTileInteraction.AcceptsTile(dungeonTileController);
        }

        public override void Cast(DungeonTiles.DungeonTileController dungeonTileController)
        {
            GlobalManager.DungeonTileInteractionManager.SetCardController(_cardController);
            GlobalManager.DungeonTileInteractionManager.InteractWithDungeonTile(dungeonTileController, _dungeonTileInteraction);
        }
    }
}

/*
 * Objective achieved once every room on the level's tagged tiles is reachable. Setup collects the
 * first room of each tile carrying the GameObjective_TileToBeExplored marker. Achived then checks
 * those rooms' Reachable flags, and CollectFocusTargets points at the tiles whose rooms are still
 * unreachable. Achievable works from the board and the last exploration data to judge whether the
 * player still has some way to make progress.
 */
using System.Collections.Generic;
using System.Linq;
using DungeonTiles;
using Encounters;
using Events;
using Helpers;
using Managers;
using UnityEngine;

namespace Game.Objective
{
    public class GameObjectiveExploreTile : GameObjective
    {
        /// <summary>
        /// First room of each tagged tile, filled by Setup; null until Setup runs and empty if no
        /// tile is tagged.
        /// </summary>
        private List<DungeonTileRoom> _roomsToExplore;

        public override bool Achived()
        {
            // Before Setup the objective counts as achieved and warns, instead of failing on the
            // null list.
            if (_roomsToExplore == null)
            {
                Debug.LogWarning($"GameObjectiveExploreTile [{name}]: Achived() called before Setup() populated rooms to explore - treating as achieved.");
                return true;
            }

            // Any room not yet reachable fails the check; an empty list, left when no tile was
            // tagged, passes at once.
            foreach (DungeonTileRoom room in _roomsToExplore)
            {
                if (!room.Reachable)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as one route to progress is found, tried in order: free tiles, an
        /// exploration-blocking encounter, then a path-blocking encounter that can be cleared. Only
        /// pickable items decide the last fallback.
        /// </summary>
        public override bool Achievable()
        {
            LogDebug("GameObjectiveExploreTile:Achievable()");

            // Free tiles on the board short-circuit the whole encounter analysis.
            if (GlobalManager.DungeonBoardController.HasFreeTiles())
            {
                LogDebug(" TRUE > Free tiles");
                return true;
            }

            // Encounters triggerable from the last exploration data drive every remaining check.
            List<EncounterController> triggeredEncounterControllerList = DungeonExplorationHelper.GetTriggerableEncounterControllerList(GlobalManager.DungeonBoardController.LastExplorationData);

            if (DungeonExplorationHelper.ThereAreExplorationBlockingEncounter(triggeredEncounterControllerList))
            {
                LogDebug(" TRUE > Blocking exploration encounter");
                return true;
            }

            // With no free tile, no exploration-blocking encounter and no path-blocking encounter,
            // the objective is judged unachievable.
            List<EncounterController> blockingPathEncounterControllerList = triggeredEncounterControllerList.FindAll(c => c.BlocksSomeConnections());
            if (blockingPathEncounterControllerList.Count == 0)
            {
                LogDebug(" FALSE > NO Blocking path encounter");
                return false;
            }

            LogDebug(" OK > Blocking path encounters : " + blockingPathEncounterControllerList.Count);

            // Item encounters are gathered here but only consulted after the clearability loop.
            List<EncounterController> pickableEncounterControllerList = triggeredEncounterControllerList.FindAll(c => c.IsItem());
            foreach (EncounterController ec in blockingPathEncounterControllerList)
            {
                // A single path-blocking encounter that the game context says can be cleared is
                // enough.
                if (GameLogicHelper.EncounterCanBeCleared(ec, GlobalManager.GameContext))
                {
                    LogDebug(" TRUE > Blocking path encounter can be cleared");
                    return true;
                }
            }

            LogDebug(" ! > No Blocking path encounters can be cleared");

            // With no clearable blocker and no item encounter, the result is false.
            if (pickableEncounterControllerList.Count == 0)
            {
                LogDebug(" TRUE > NO items to pickup");
                return false;
            }

            // Any pickable item among the triggerable encounters keeps the objective achievable,
            // without checking what the item does.
            LogDebug(" ! > Items pickable : " + string.Join("", pickableEncounterControllerList.Select(e => e.EncounterGameEntity.name)));

            LogDebug(" TRUE > all requirements met");
            return true;
        }

        /// <summary>
        /// Adds the tile transform of each listed room that is still unreachable, skipping null
        /// rooms and rooms without a tile controller. It adds nothing before Setup and does not
        /// check targets for duplicates.
        /// </summary>
        public override void CollectFocusTargets(List<Transform> targets)
        {
            if (_roomsToExplore == null)
            {
                return;
            }

            foreach (DungeonTileRoom room in _roomsToExplore)
            {
                if (room != null && !room.Reachable && room.DungeonTileController != null)
                {
                    targets.Add(room.DungeonTileController.transform);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list on every call, so a second Setup replaces the earlier rooms.
        /// </summary>
        public override void Setup(GameObjectiveSetupData setupData)
        {
            _roomsToExplore = new List<DungeonTileRoom>();

            // Tiles are found by the presence of the GameObjective_TileToBeExplored component on
            // them.
            List<DungeonTileController> taggedTiles = setupData.DungeonBoardManager.GetDungeonGrid().GetTilesWithComponent<GameObjective_TileToBeExplored>();

            // With no tagged tile the list stays empty, which makes Achived report true at once.
            if (taggedTiles.Count == 0)
            {
                Debug.LogWarning($"GameObjectiveExploreTile [{name}]: no tiles tagged with GameObjective_TileToBeExplored found on this level - objective has nothing to explore.");
                return;
            }

            // Only the first room of each tagged tile is tracked, even if a tile has more.
            foreach (DungeonTileController tile in taggedTiles)
            {
                _roomsToExplore.Add(tile.GetFirstRoom());
            }
        }
    }
}

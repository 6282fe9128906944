/*
 * Decides whether any starting room can reach a room holding a level exit on a PlacementBoardView.
 * Evaluate drops null and duplicate starting rooms and gathers exit rooms from every tile of the
 * grid that is not an external wall. It then asks DungeonPathProbe.Walk for a walk over rooms
 * alone, and only when that walk stops at free cells does it replay the search across free cells
 * through ReachesAcrossFreeCells. A retired check answers NOT_APPLICABLE without walking, and the
 * retired flag is the only state it keeps.
 */
using System.Collections.Generic;
using UnityEngine;
using DungeonTiles;

namespace Dungeon.Connectivity
{
    public class DungeonExitPathCheck
    {
        /// <summary>
        /// Set by Retire or SetRetired; while it is true, Evaluate does no work at all.
        /// </summary>
        private bool _retired;

        public bool IsRetired { get { return _retired; } }

        public void Retire()
        {
            _retired = true;
        }

        /// <summary>
        /// Unlike Retire, this can also clear the flag so that the check evaluates again.
        /// </summary>
        public void SetRetired(bool retired)
        {
            _retired = retired;
        }

        /// <summary>
        /// Tells whether the starting rooms can reach a room holding a level exit on the given view.
        /// </summary>
        public Enums.ExitPathVerdictEnum Evaluate(PlacementBoardView view, DungeonGrid dungeonGrid, IReadOnlyList<DungeonTileRoom> startingRooms, bool debug)
        {
            if (_retired)
                return Enums.ExitPathVerdictEnum.NOT_APPLICABLE;

            // A set drops repeated starting rooms, so the walks seed each room once and the logged
            // count is of distinct rooms.
            HashSet<DungeonTileRoom> startRooms = new HashSet<DungeonTileRoom>();
            foreach (DungeonTileRoom startingRoom in startingRooms)
            {
                if (startingRoom != null)
                    startRooms.Add(startingRoom);
            }

            // Exit rooms are read from the grid's tiles, not from the view.
            HashSet<DungeonTileRoom> exitRooms = CollectExitRooms(dungeonGrid);
            // With no start or no exit there is nothing to connect, and this is reported apart
            // from NOT_CONNECTED.
            if (startRooms.Count == 0 || exitRooms.Count == 0)
            {
                if (debug)
                    Debug.Log("EXIT PATH CHECK : Not applicable - " + startRooms.Count + " starting rooms, " + exitRooms.Count + " exit rooms");

                return Enums.ExitPathVerdictEnum.NOT_APPLICABLE;
            }

            // REACHED and CLOSED settle the verdict; the remaining outcome, OPEN, means some side
            // faced a free cell and needs the second walk.
            Enums.DungeonPathOutcomeEnum outcome = DungeonPathProbe.Walk(view, startRooms, exitRooms);
            // Stays "not walked" in the log unless the second walk runs.
            string acrossFreeCells = "not walked";
            Enums.ExitPathVerdictEnum verdict;

            if (outcome == Enums.DungeonPathOutcomeEnum.REACHED)
            {
                verdict = Enums.ExitPathVerdictEnum.CONNECTED;
            }
            else if (outcome == Enums.DungeonPathOutcomeEnum.CLOSED)
            {
                // The walk met no free cell, so crossing free cells is not tried.
                verdict = Enums.ExitPathVerdictEnum.CLOSED;
            }
            else
            {
                // The walk stopped at free cells: replay it across them, following the openings they allow.
                bool reached = DungeonPathProbe.ReachesAcrossFreeCells(view, startRooms, exitRooms);
                acrossFreeCells = reached ? "REACHED" : "NOT REACHED";
                verdict = reached ? Enums.ExitPathVerdictEnum.CONNECTED : Enums.ExitPathVerdictEnum.NOT_CONNECTED;
            }

            if (debug)
                Debug.Log("EXIT PATH CHECK : " + startRooms.Count + " starting rooms, " + exitRooms.Count + " exit rooms - from start " + outcome + ", across free cells " + acrossFreeCells + " => " + verdict);

            return verdict;
        }

        /// <summary>
        /// Collects the rooms holding a level exit, skipping the external walls.
        /// </summary>
        private static HashSet<DungeonTileRoom> CollectExitRooms(DungeonGrid dungeonGrid)
        {
            HashSet<DungeonTileRoom> exitRooms = new HashSet<DungeonTileRoom>();
            foreach (DungeonTileController dungeonTileController in dungeonGrid.GetAllTiles())
            {
                // External wall tiles never contribute exit rooms, even if an encounter on them is
                // a level exit.
                if (dungeonTileController.IsExternalWall)
                    continue;
                    
                DungeonTileRoom[] roomArray = dungeonTileController.GetRoomArray();
                for (int i = 0; i < roomArray.Length; i++)
                {
                    DungeonTileRoom dungeonTileRoom = roomArray[i];
                    // Null slots in the room array are skipped.
                    if (dungeonTileRoom != null && HoldsLevelExit(dungeonTileRoom))
                        exitRooms.Add(dungeonTileRoom);
                }
            }
            return exitRooms;
        }

        /// <summary>
        /// True when the room has a level exit among its encounters.
        /// </summary>
        private static bool HoldsLevelExit(DungeonTileRoom room)
        {
            foreach (Encounters.EncounterController encounterController in room.EncounterControllerList)
            {
                // Empty encounter slots and encounters without a game entity are passed over
                // instead of failing.
                if (encounterController == null || encounterController.EncounterGameEntity == null)
                    continue;

                // The first level exit found is enough; the remaining encounters are not checked.
                if (Helpers.GameEntityHelper.IsLevelExit(encounterController.EncounterGameEntity.ID))
                    return true;
            }
            return false;
        }
    }
}

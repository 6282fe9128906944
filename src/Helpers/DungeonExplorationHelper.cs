/*
 * Gathers the encounters of every room an ExplorationObserver has explored, and answers whether
 * any of them blocks exploration or is an item. An encounter counts only while IsTriggerable
 * returns true. The observer overloads build the combined list and delegate to the list overloads.
 */
using DungeonTiles;
using System.Collections.Generic;
using Encounters;
using Dungeon;

namespace Helpers
{
    public class DungeonExplorationHelper
    {
        public static bool ThereAreExplorationBlockingEncounter(ExplorationObserver explorationObserver)
        {
            return ThereAreExplorationBlockingEncounter(GetEncounterControllerList(explorationObserver));
        }

        public static List<EncounterController> GetEncounterControllerList(ExplorationObserver explorationObserver)
        {
            List<EncounterController> encounterControllerList = new();
            foreach (DungeonTileRoom dungeonTileRoom in explorationObserver.ExploredRoomList)
            {
                // Rooms are appended in ExploredRoomList order with no de-duplication, so an
                // encounter listed by two rooms appears twice.
                encounterControllerList.AddRange(dungeonTileRoom.EncounterControllerList);
            }
            return encounterControllerList;
        }
        
        public static List<EncounterController> GetTriggerableEncounterControllerList(ExplorationObserver explorationObserver)
        {
            return GetEncounterControllerList(explorationObserver).FindAll(c => c.IsTriggerable());
        }
        
        public static List<EncounterController> GetExplorationBlockingEncounterControllerList(ExplorationObserver explorationObserver)
        {
            return GetEncounterControllerList(explorationObserver).FindAll(c => c.IsTriggerable() && c.BlocksExploration());
        }

        public static bool ThereAreExplorationBlockingEncounter(List<EncounterController> encounterControllerList)
        {
            // An empty list returns false, as the loop would anyway.
            if (encounterControllerList.Count == 0) return false;
            foreach (EncounterController encounterController in encounterControllerList)
            {
                // IsTriggerable is checked first, so BlocksExploration runs only for triggerable
                // encounters, and the first match ends the loop.
                if (encounterController.IsTriggerable() && encounterController.BlocksExploration()) return true;
            }
            return false;
        }
        
        public static bool ThereAreItemEncounters(ExplorationObserver explorationObserver)
        {
            return ThereAreItemEncounters(GetEncounterControllerList(explorationObserver));
        }

        public static bool ThereAreItemEncounters(List<EncounterController> encounterControllerList)
        {
            if (encounterControllerList.Count == 0) return false;
            foreach (EncounterController encounterController in encounterControllerList)
            {
                // Same rule as the blocking check, with IsItem in place of BlocksExploration.
                if (encounterController.IsTriggerable() && encounterController.IsItem()) return true;
            }
            return false;
        }
    }
}

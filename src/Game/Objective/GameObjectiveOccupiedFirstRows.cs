/*
 * Objective achieved when row 1 of the dungeon grid has no free tile left; Achievable always
 * returns true.
 */
using Managers;
using UnityEngine;

namespace Game.Objective
{
    public class GameObjectiveOccupiedFirstRows : GameObjective
    {
        public override bool Achived()
        {
            return !GlobalManager.DungeonBoardController.DungeonGrid.RowHasFreeTile(1);
        }

        public override bool Achievable()
        {

            return true;
        }
    }
}

/*
 * On entry, shifts the dungeon board with rotation S; the base call runs GameState's empty hook.
 */
using Enums;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateShiftDungeon : GameState
    {
        public override void OnEnterLogic()
        {
            base.OnEnterLogic();

            GlobalManager.DungeonBoardController.ShiftDungeon(TileRotationEnum.S);
        }
    }
}

/*
 * Forwards dungeon setup to its grid controller and movement components, either from a dungeon
 * source built by the global dungeon builder or from a saved board snapshot.
 */
using Dungeon;
using Game.Save;
using Managers;
using UnityEngine;

namespace DecksOfCards
{
    /// <summary>
    /// The dungeon side of the board. Owns the dungeon grid and its movement.
    /// </summary>
    public class DungeonBoardManager : MonoBehaviour
    {
        [SerializeField] private DungeonBoardController _dungeonBoardController;
        [SerializeField] private DungeonBoardMovement _dungeonBoardMovement;

        public DungeonGrid GetDungeonGrid()
        {
            return _dungeonBoardController.DungeonGrid;
        }

        public void Initialize(DungeonSource dungeonSource)
        {
            // The same definition goes to both components, so grid and movement work from one
            // definition.
            DungeonDefinition dungeonDefinition = GlobalManager.DungeonBuilder.Build(dungeonSource);
            _dungeonBoardController.Initialize(dungeonDefinition);
            _dungeonBoardMovement.Initialize(dungeonDefinition);
        }

        /// <summary>
        /// Rebuilds the dungeon grid from a checkpoint snapshot.
        /// </summary>
        public void InitializeFromSnapshot(BoardSnapshot boardSnapshot)
        {
            // Only game mode and grid size are filled in, for movement; the controller rebuilds
            // the grid from the snapshot itself.
            DungeonDefinition dungeonDefinition = new DungeonDefinition();
            dungeonDefinition.SetGameMode(GlobalManager.GameContext.GameMode);
            dungeonDefinition.SetSizeX(boardSnapshot.GridSizeX);
            dungeonDefinition.SetSizeY(boardSnapshot.GridSizeY);

            _dungeonBoardController.InitializeFromSnapshot(boardSnapshot);
            _dungeonBoardMovement.Initialize(dungeonDefinition);
        }

        public void ShutDown()
        {
            // Only the controller is shut down; movement gets no shutdown call here.
            _dungeonBoardController.ShutDown();
        }
    }
}

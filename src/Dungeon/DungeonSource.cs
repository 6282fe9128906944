using Enums;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// The authored dungeon a run is built from: its game mode and the setup board whose children
    /// DungeonBuilder turns into a DungeonDefinition.
    /// </summary>
    public class DungeonSource : MonoBehaviour
    {
        [SerializeField] private GameModeEnum _gameMode = GameModeEnum.SINGLE;
        /// <summary>
        /// Holds a child named "DungeonBoard", whose scale gives the grid size, and the grid walls,
        /// tiles and tile definitions tagged with an EntityType.
        /// </summary>
        [SerializeField] private GameObject _dungeonSetupBoard;
        /// <summary>
        /// Saved with a run snapshot; a snapshot taken with another version is discarded.
        /// </summary>
        [SerializeField] private int _version = 1;

        public GameModeEnum GameMode => _gameMode;
        public GameObject DungeonSetupBoard => _dungeonSetupBoard;
        public int Version => _version;
    }
}

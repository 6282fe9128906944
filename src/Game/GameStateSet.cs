/*
 * A per-dungeon component that only holds references to the GameState objects making up one
 * dungeon's game loop: setup, exploration, victory, last-floor victory, defeat and end. They are
 * assigned in the inspector and exposed through matching read-only properties. It performs no
 * transitions itself.
 */
using Game.States;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Class GameStateSet. Each dungeon defines the full lifecycle (states that compose the game loop).
    /// </summary>
    public class GameStateSet : MonoBehaviour
    {
        #region Fields
        
        [SerializeField] private GameState _gameStateSetup;
        [SerializeField] private GameState _gameStateExploration;
        [SerializeField] private GameState _gameStateVictory;
        /// <summary>
        /// When left unassigned, GameStateLastFloorVictory returns null.
        /// </summary>
        [Tooltip("Optional. The state the last floor of a floors dungeon goes to when its objectives are achieved, " +
                 "instead of Game State Victory. Normally the shared GameStateWin.")]
        [SerializeField] private GameState _gameStateLastFloorVictory;
        [SerializeField] private GameState _gameStateDefeat;
        [SerializeField] private GameState _gameStateEnd;
        #endregion
        
        #region Properties
        public GameState GameStateSetup => _gameStateSetup;
        public GameState GameStateExploration => _gameStateExploration;
        public GameState GameStateVictory => _gameStateVictory;
        public GameState GameStateLastFloorVictory => _gameStateLastFloorVictory;
        public GameState GameStateDefeat => _gameStateDefeat;
        public GameState GameStateEnd => _gameStateEnd;
        #endregion
    }
}

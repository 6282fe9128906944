using System.Collections.Generic;
using DecksOfCards;
using Dungeon;
using Encounters;
using Enums;
using Game.Objective;
using UnityEngine;
using Visual.DungeonTileVisual;

namespace Game
{
    /// <summary>
    /// MonoBehaviour that holds the configuration data for a game session, including dungeon setup, objectives, and game mode.
    /// This component can be attached to a GameObject in the editor to configure game settings before starting.
    /// </summary>
    public class GameSetupData : MonoBehaviour
    {
        #region Inspector Fields
        [SerializeField] private string _dungeonSetupTag;
        [SerializeField] private int _startingDungeonLevel = 1;
        [SerializeField] private string _dungeonNameLabel;
        [SerializeField] private string _dungeonDescriptionLabel;
        [SerializeField] private int _version = 1;

        /// <summary>
        /// Serialized raw; read it through LastFloor, which applies the game-mode rule.
        /// </summary>
        [Tooltip("Floors dungeons only: the floor whose exit ends the run as a victory. 0 = no last floor, " +
                 "the dungeon goes on floor after floor. Ignored by single and infinite dungeons.")]
        [Min(0)]
        [SerializeField]
        private int _maxFloor;

        [Tooltip("The dungeon's tier. A run transfers fewer PX to the guild the further the guild's Prestige " +
                 "level at run start is above it (see the Experience Transfer Table). 0 = not assigned: " +
                 "every PX is transferred.")]
        [Min(0)]
        [SerializeField]
        private int _tier;

        [SerializeField] private int numberOfDungeonCards;
        /// <summary>
        /// Values of 0 or 1 disable level increments in InfiniteDungeonLevelController.
        /// </summary>
        [SerializeField] private int _shiftsPerDungeonLevel;
        /// <summary>
        /// Values of 0 or 1 disable card limit resets in InfiniteDungeonLevelController.
        /// </summary>
        [SerializeField] private int _shiftsPerCardLimitReset;
        [SerializeField] private CardSetSource _dungeonCardSetSource;
        [SerializeField] private DungeonSource _dungeonSetSource;
        [SerializeField] private DungeonTileset _dungeonTileSet;
        [SerializeField] private DungeonTileDefinition _dungeonTileDefinition;
        [SerializeField] private GameStateSet _gameStateSet;

        [SerializeField] private EncounterDefinitionPack _defaultEncounterDefinition;
        /// <summary>
        /// The same component must not also appear in the success condition list, or it is dropped
        /// as a success condition.
        /// </summary>
        [SerializeField] private List<GameObjective> _gameObjectiveList;

        [Header("Success conditions (optional)")]
        [Tooltip("Run-long objectives. Once every one of them has been achieved the run ends as a victory " +
                 "however it ends - retreat, death or a failed floor objective. Leave empty for a dungeon " +
                 "without success conditions. An entry must be its own component: not one that is also in the " +
                 "Game Objective List, and without activation conditions, which are not evaluated here.")]
        [SerializeField] private List<GameObjective> _successConditionList = new();

        [Header("Encounter director (optional)")]
        [Tooltip("Per-spawner processors applied to this dungeon only, after the global ones on the scene's " +
                 "EncounterDirector.")]
        [SerializeField] private List<EncounterDirectorProcessor> _encounterDirectorProcessors = new();

        [Tooltip("Tile processors applied to this dungeon only: they see a whole tile's roll, empty spawners " +
                 "included, before any of it is spawned.")]
        [SerializeField] private List<EncounterDirectorTileProcessor> _encounterDirectorTileProcessors = new();

        #endregion

        #region Public Methods
        /// <summary>Returns the unique identifier for this dungeon setup.</summary>
        public string DungeonSetupTag => _dungeonSetupTag;
        /// <summary>Returns the localization key for the dungeon name display.</summary>
        public string DungeonNameLabel => _dungeonNameLabel;
        /// <summary>Returns the localization key for the dungeon description display.</summary>
        public string DungeonDescriptionLabel => _dungeonDescriptionLabel;
        /// <summary>Returns the Dungeon Level this setup's dungeon starts at.</summary>
        public int StartingDungeonLevel => _startingDungeonLevel;
        /// <summary>Returns the raw floor cap (0 = unset/none). Prefer <see cref="LastFloor"/>, which normalizes to the floors mode.</summary>
        public int MaxFloor => _maxFloor;
        /// <summary>
        /// Returns the floor whose exit ends the run as a victory, or 0 when the run has none.
        ///
        /// Only handled in the floors game mode, so a cap authored on a single or infinite dungeon reports
        /// none rather than ending the run.
        /// </summary>
        public int LastFloor
        {
            get
            {
                // A missing dungeon source counts as not floors mode, so no last floor.
                if (_dungeonSetSource == null || _dungeonSetSource.GameMode != GameModeEnum.FLOORS) return 0;

                // Clamped again because Min(0) only constrains inspector edits, not serialized
                // data.
                return Mathf.Max(0, _maxFloor);
            }
        }

        /// <summary>Returns the dungeon's tier (0 = unassigned). See the Experience Transfer Table.</summary>
        public int Tier => Mathf.Max(0, _tier);
        /// <summary>Returns the version number for this dungeon setup.</summary>
        public int Version => _version;
        /// <summary>Returns the number of cards available for the dungeon crafting phase.</summary>
        public int NumberOfDungeonCards => numberOfDungeonCards;
        /// <summary>Returns the number of dungeon shifts required to advance one dungeon level (infinite mode).</summary>
        public int ShiftsPerDungeonLevel => _shiftsPerDungeonLevel;
        /// <summary>Returns the number of dungeon shifts between card limit resets (infinite mode).</summary>
        public int ShiftsPerCardLimitReset => _shiftsPerCardLimitReset;
        /// <summary>Returns the source configuration for dungeon card set generation.</summary>
        public CardSetSource DungeonCardSetSource => _dungeonCardSetSource;
        /// <summary>Returns the tileset used for the dungeon walls.</summary>
        public DungeonTileset DungeonTileSet => _dungeonTileSet;
        /// <summary>Returns the dungeon source that defines the tile layout and game mode.</summary>
        public DungeonSource DungeonSource => _dungeonSetSource;
        /// <summary>Returns the tile definition used when generating the dungeon layout.</summary>
        public DungeonTileDefinition DungeonTileDefinition => _dungeonTileDefinition;
        /// <summary>Returns the state set defining the game flow states for this session.</summary>
        public GameStateSet GameStateSet => _gameStateSet;
        /// <summary>Returns the default encounter definition pack used during setup.</summary>
        public EncounterDefinitionPack DefaultEncounterDefinition => _defaultEncounterDefinition;
        /// <summary>Returns the list of game objectives configured for this session.</summary>
        public List<GameObjective> GameObjectiveList => _gameObjectiveList;
        /// <summary>
        /// The run's success conditions. Empty is a legal, normal dungeon.
        /// </summary>
        public List<GameObjective> SuccessConditionList => _successConditionList;
        /// <summary>
        /// Dungeon-scoped encounter director processors. They run after the global ones, so the level gets
        /// the last word.
        /// </summary>
        public List<EncounterDirectorProcessor> EncounterDirectorProcessors => _encounterDirectorProcessors;
        /// <summary>Dungeon-scoped tile processors: they see a whole roll at once, empty spawners included.</summary>
        public List<EncounterDirectorTileProcessor> EncounterDirectorTileProcessors => _encounterDirectorTileProcessors;
        #endregion
    }
}

/*
 * A single scene component that gathers the game's other components in serialized slots and
 * exposes each one through a static read-only property, so any script can write
 * GlobalManager.CardManager instead of searching the scene. Awake stores the first instance in the
 * static Instance field and then initializes the card database. Every static property reads
 * through Instance on each call. Reading one before this component's Awake has run, or after the
 * instance is gone, throws a NullReferenceException. Nothing here checks the slots, so an
 * unassigned slot reads back as null.
 */
using UnityEngine;
namespace Managers
{
    public class GlobalManager : MonoBehaviour
    {
        /// <summary>
        /// Holds the GlobalManager that passed the duplicate check in FirstInitialize. It is a
        /// public static field, so any code can overwrite it.
        /// </summary>
        public static GlobalManager Instance;
        /// <summary>
        /// Each serialized slot is assigned in the Inspector and returned unchanged by the static
        /// property of the same type below.
        /// </summary>
        [SerializeField] private Game.GameContext _gameContext;
        [SerializeField] private Interaction.DragController _dragController;
        [SerializeField] private UI.DebugOverlayController _debugOverlayController;
        [SerializeField] private AbortActionManager _abortActionManager;
        [SerializeField] private Game.GameManager _gameManager;
        [SerializeField] private DecksOfCards.CardManager _cardManager;
        [SerializeField] private Dungeon.DungeonBuilder _dungeonBuilder;
        [SerializeField] private Dungeon.DungeonBoardController _dungeonBoardController;
        [SerializeField] private DungeonTiles.DungeonTileBuilder _dungeonTileBuilder;
        [SerializeField] private Dungeon.DungeonBoardMovement _dungeonBoardMovement;
        [SerializeField] private CardDatabase _cardDatabase;
        [SerializeField] private DecksOfCards.DungeonDeckManager _dungeonDeckManager;
        [SerializeField] private DecksOfCards.PlayerDeckManager _playerDeckManager;
        [SerializeField] private Dungeon.DungeonExploration _dungeonExploration;
        [SerializeField] private Game.GameObjectiveSystem _gameObjectiveSystem;
        [SerializeField] private Combat.CombatController _combatController;
        [SerializeField] private Game.GameStarter _gameStarter;
        [SerializeField] private CameraManager _cameraManager;
        [SerializeField] private UI.CombatPanelController _combatPanelController;
        [SerializeField] private GameEvents.GameEventManager _gameEventManager;
        [SerializeField] private DungeonTileInteractionManager _dungeonTileInteractionManager;
        [SerializeField] private ActionPointsManager _actionPointsManager;
        [SerializeField] private LocalizationManager _localizationManager;
        [SerializeField] private GameObjectiveWidgetManager objectiveWidgetManager;
        [SerializeField] private EncounterDoorManager _encounterDoorManager;
        [SerializeField] private UI.BackgroundManager _backgroundManager;
        [SerializeField] private Game.GameMetricsCollector _gameMetricsCollector;
        [SerializeField] private Buffs.BuffGlobalManager _buffGlobalManager;
        [SerializeField] private Game.GameSettings _gameSettings;
        [SerializeField] private ExperienceManager _experienceManager;
        [SerializeField] private Characters.CharacterManager _characterManager;
        [SerializeField] private Guild.GuildLogic _guildLogic;
        [SerializeField] private Guild.Alchemy.AlchemyCraftingLogic _alchemyCraftingLogic;
        [SerializeField] private Game.Save.RunContentRegistry _runContentRegistry;
        [SerializeField] private Game.Save.RunSnapshotService _runSnapshotService;
        [SerializeField] private MenuManager _menuManager;
        [SerializeField] private UI.Dialogs.ConfirmationDialogController _confirmationDialogController;
        [SerializeField] private Interaction.Feedback.CardPlayRejectionFeedbackTable _cardPlayRejectionFeedbackTable;
        [SerializeField] private Combat.ChainDeathSequencer _chainDeathSequencer;
        [SerializeField] private Market.MarketManager _marketManager;
        [SerializeField] private UI.Dialogs.QuantityDialogController _quantityDialogController;
        [SerializeField] private UI.Dialogs.TextInputDialogController _textInputDialogController;
        [SerializeField] private UI.Dialogs.TestSnapshotListDialogController _testSnapshotListDialogController;
        [SerializeField] private Tutorial.TutorialManager _tutorialManager;
        [SerializeField] private Telemetry.TelemetryManager _telemetryManager;
        [SerializeField] private UI.Dialogs.TelemetryConsentDialogController _telemetryConsentDialogController;
        [SerializeField] private UI.Dialogs.UpdateAvailableDialogController _updateAvailableDialogController;
        [SerializeField] private UI.GuildLibrary.LibraryCardDiscoveredDialogController _libraryCardDiscoveredDialogController;
        [SerializeField] private Settings.SettingsService _settingsService;
        [SerializeField] private DecksOfCards.CardHandHoverStrip _cardHandHoverStrip;
        /// <summary>
        /// The accessors keep no copy of Instance and read it on every call, so they always follow
        /// whatever Instance currently points to.
        /// </summary>
        public static Game.GameContext GameContext => Instance._gameContext;
        public static Interaction.DragController DragController => Instance._dragController;
        public static UI.DebugOverlayController DebugOverlayController => Instance._debugOverlayController;
        public static AbortActionManager AbortActionManager => Instance._abortActionManager;
        public static Game.GameManager GameManager => Instance._gameManager;
        public static DecksOfCards.CardManager CardManager => Instance._cardManager;
        public static Dungeon.DungeonBuilder DungeonBuilder => Instance._dungeonBuilder;
        public static Dungeon.DungeonBoardController DungeonBoardController => Instance._dungeonBoardController;
        /// <summary>
        /// This accessor has no slot of its own. It reaches through the board controller, so it
        /// needs _dungeonBoardController to be assigned and returns whatever that controller's
        /// ExternalWallSpawner holds.
        /// </summary>
        public static Dungeon.DungeonExternalWallSpawner DungeonExternalWallSpawner => Instance._dungeonBoardController.ExternalWallSpawner;
        public static DungeonTiles.DungeonTileBuilder DungeonTileBuilder => Instance._dungeonTileBuilder;
        public static Dungeon.DungeonBoardMovement DungeonBoardMovement => Instance._dungeonBoardMovement;
        public static CardDatabase CardDatabase => Instance._cardDatabase;
        public static DecksOfCards.DungeonDeckManager DungeonDeckManager => Instance._dungeonDeckManager;
        public static DecksOfCards.PlayerDeckManager PlayerDeckManager => Instance._playerDeckManager;
        public static Dungeon.DungeonExploration DungeonExploration => Instance._dungeonExploration;
        public static Game.GameObjectiveSystem GameObjectiveSystem => Instance._gameObjectiveSystem;
        public static Combat.CombatController CombatController => Instance._combatController;
        public static Game.GameStarter GameStarter => Instance._gameStarter;
        public static CameraManager CameraManager => Instance._cameraManager;
        public static UI.CombatPanelController CombatPanelController => Instance._combatPanelController;
        public static GameEvents.GameEventManager GameEventManager => Instance._gameEventManager;
        public static DungeonTileInteractionManager DungeonTileInteractionManager => Instance._dungeonTileInteractionManager;
        public static ActionPointsManager ActionPointsManager => Instance._actionPointsManager;
        public static LocalizationManager LocalizationManager => Instance._localizationManager;
        public static GameObjectiveWidgetManager ObjectiveWidgetManager => Instance.objectiveWidgetManager;
        public static EncounterDoorManager EncounterDoorManager => Instance._encounterDoorManager;
        public static UI.BackgroundManager BackgroundManager => Instance._backgroundManager;
        public static Game.GameMetricsCollector GameMetricsCollector => Instance._gameMetricsCollector;
        public static Buffs.BuffGlobalManager BuffGlobalManager => Instance._buffGlobalManager;
        public static Game.GameSettings GameSettings => Instance._gameSettings;
        public static ExperienceManager ExperienceManager => Instance._experienceManager;
        public static Characters.CharacterManager CharacterManager => Instance._characterManager;
        public static Guild.GuildLogic GuildLogic => Instance._guildLogic;
        public static Guild.Alchemy.AlchemyCraftingLogic AlchemyCraftingLogic => Instance._alchemyCraftingLogic;
        public static Game.Save.RunContentRegistry RunContentRegistry => Instance._runContentRegistry;
        public static Game.Save.RunSnapshotService RunSnapshotService => Instance._runSnapshotService;
        public static MenuManager MenuManager => Instance._menuManager;
        public static UI.Dialogs.ConfirmationDialogController ConfirmationDialogController => Instance._confirmationDialogController;
        public static Interaction.Feedback.CardPlayRejectionFeedbackTable CardPlayRejectionFeedbackTable => Instance._cardPlayRejectionFeedbackTable;
        public static Combat.ChainDeathSequencer ChainDeathSequencer => Instance._chainDeathSequencer;
        public static Market.MarketManager MarketManager => Instance._marketManager;
        public static UI.Dialogs.QuantityDialogController QuantityDialogController => Instance._quantityDialogController;
        public static UI.Dialogs.TextInputDialogController TextInputDialogController => Instance._textInputDialogController;
        public static UI.Dialogs.TestSnapshotListDialogController TestSnapshotListDialogController => Instance._testSnapshotListDialogController;
        public static UI.GuildLibrary.LibraryCardDiscoveredDialogController LibraryCardDiscoveredDialogController => Instance._libraryCardDiscoveredDialogController;
        public static Tutorial.TutorialManager TutorialManager => Instance._tutorialManager;
        public static Telemetry.TelemetryManager TelemetryManager => Instance._telemetryManager;
        public static UI.Dialogs.TelemetryConsentDialogController TelemetryConsentDialogController => Instance._telemetryConsentDialogController;
        public static UI.Dialogs.UpdateAvailableDialogController UpdateAvailableDialogController => Instance._updateAvailableDialogController;
        public static Settings.SettingsService SettingsService => Instance._settingsService;
        public static DecksOfCards.CardHandHoverStrip CardHandHoverStrip => Instance._cardHandHoverStrip;
        /// <summary>
        /// Unity gives no fixed order between this Awake and other components' Awake methods.
        /// Another script that reads these accessors in its own Awake can therefore find Instance
        /// still null, while Start and later callbacks run after every Awake in the loaded scene.
        /// </summary>
        private void Awake()
        {
            FirstInitialize();
        }

        private void FirstInitialize()
        {
            // Unity's overloaded comparison makes a destroyed GlobalManager compare equal to null.
            // A new instance therefore takes over when the old one is gone, and is rejected only
            // while a different live one is registered.
            if (Instance != null && Instance != this)
            {
                Debug.LogError("GLOBAL MANAGER : Already instanced");
                // Destroy(this) removes only this component and leaves its GameObject and the
                // registered instance untouched. The return stops the duplicate from overwriting
                // Instance or initializing the card database a second time.
                Destroy(this);
                return;
            }

            // Instance is assigned before the card database is initialized, so anything that
            // CardDatabase.Init reaches through these accessors already finds the instance set.
            Instance = this;
            // Runs once, for the registered instance only. If the _cardDatabase slot is left
            // empty, this line throws and the rest of Awake is lost.
            _cardDatabase.Init();
        }

    }
}

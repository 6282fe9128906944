// "DungeonScene", the game's main scene, as the build would hold it: the camera and event system, the "Game"
// root with GlobalManager and the services it serializes (campaign bootstrap, context and account, localization,
// guild, market, alchemy, experience, characters, settings, sound, tutorial, version check, telemetry, run
// snapshots, menus, quests), the canvas with the menu trees and the dialogs (Dungeon/DungeonCanvas.cs), and the board
// with the run's objects (Dungeon/DungeonBoard.cs), the end of a run (Dungeon/RunEnd.cs), the success conditions (Dungeon/RunObjectives.cs), the test snapshots (Dungeon/TestSnapshots.cs) and the quests (Dungeon/QuestSection.cs).
using System.Linq;
using System.Reflection;
using Campaigns;
using Characters;
using Game;
using Game.Save;
using Guild;
using Guild.Alchemy;
using Inventory;
using Managers;
using Market;
using Player;
using Settings;
using Sound;
using Telemetry;
using Tutorial;
using UI.Dialogs;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityStandIn;
using VersionCheck;
using static Example.SceneBuilder;

namespace Example
{
    static class DungeonScene
    {
        // The string table collections LocalizationManager registers by key prefix.
        static readonly string[] StringTables = { "ui_Texts", "entity_Texts", "popup_Texts", "tooltip_Texts", "quest_Texts", "card_Texts" };

        const string ItemRegistryPath = "Assets/Items/ItemRegistry.json";

        public static void Build()
        {
            var camera = Root("Main Camera", typeof(Camera));
            // Camera.main finds the camera by this tag.
            camera.tag = "MainCamera";
            // The overlay camera under it keeps the main camera's lens.
            Node("OverlayCamera", camera.transform, typeof(Camera), typeof(Visual.CameraLensFollower));
            var events = Root("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
            var game = BuildGame();
            // Passing true also searches inactive objects, which every lookup here needs before
            // the activation below.
            var canvas = DungeonCanvas.Build(game.GetComponentInChildren<MenuManager>(true));
            Tooltips.Build(canvas);
            MarketSection.Build(game, canvas);
            var board = DungeonBoard.Build(game, canvas, camera);
            RunEnd.Build(game, canvas, board);
            RunObjectives.Build(board.transform);
            EncounterDirection.Build(board.transform);
            TestSnapshots.Build(canvas);
            AlchemySection.Build(game, canvas);
            VaultSection.Build(game, canvas, board);
            HeroSection.Build(canvas);
            DungeonInterface.Build(game, canvas, board);
            QuestSection.Build(game, canvas, board);
            LibrarySection.Build(game, canvas);
            // Kept after the sections above, so everything they add to the canvas already exists.
            QuestSection.Link(game, canvas);
            SceneHelpers.Build(canvas);
            UiControls.Build(canvas, board);

            // Set after the canvas is built, since the dialogs these point at live there.
            Set(game.GetComponentInChildren<VersionCheckManager>(true), "_dialog", canvas.GetComponentInChildren<UpdateAvailableDialogController>(true));
            Set(game.GetComponentInChildren<TutorialManager>(true), "_commonDialog", canvas.GetComponentInChildren<TutorialDialogController>(true));
            TutorialSteps.Build(canvas.transform);
            DungeonAudio.Build(canvas, game.GetComponentInChildren<SoundBoard>(true));
            // Runs after every section, so each component GlobalManager looks for is already in
            // one of the three roots.
            Wire(game.GetComponentInChildren<GlobalManager>(true), game, canvas, board);

            // Nothing is activated until all references are set, so each Awake sees the scene
            // fully wired.
            camera.SetActive(true);
            events.SetActive(true);
            // The services wake in one tree, so [DefaultExecutionOrder] (CampaignBootstrap first) orders them.
            game.SetActive(true);
            // The canvas and the board wake after the services, so their Awake runs once the
            // services' Awake has.
            canvas.SetActive(true);
            board.SetActive(true);
        }

        static GameObject BuildGame()
        {
            var game = Root("Game");
            Node("GlobalManager", game.transform, typeof(GlobalManager));
            var bootstrap = Node("CampaignBootstrap", game.transform, typeof(CampaignBootstrap));
            // AccountData shares the GameContext node, and GameContext is pointed at that sibling
            // below.
            var context = Node("GameContext", game.transform, typeof(GameContext), typeof(AccountData));
            var localization = Node("Localization", game.transform, typeof(LocalizationManager));
            var guild = Node("Guild", game.transform, typeof(GuildLogic));
            // The container and the controller share a node, as Inventory requires.
            var vault = Node("Vault", guild.transform, typeof(ItemContainer), typeof(GuildVaultInventoryController));
            var backpack = Node("MissionBackpack", guild.transform, typeof(ItemContainer), typeof(GuildMissionBackpackInventoryController));
            Node("Alchemy", guild.transform, typeof(AlchemyCraftingLogic));
            var market = Node("Market", game.transform, typeof(MarketManager));
            var stock = Node("Stock", market.transform, typeof(ItemContainer), typeof(MarketInventoryController));
            var experience = Node("Experience", game.transform, typeof(ExperienceManager));
            Node("Characters", game.transform, typeof(CharacterManager));
            var settings = Node("Settings", game.transform, typeof(SettingsService));
            Node("Sound", game.transform, typeof(SoundBoard));
            Node("Tutorial", game.transform, typeof(TutorialManager));
            var versionCheck = Node("VersionCheck", game.transform, typeof(VersionCheckManager));
            var telemetry = Node("Telemetry", game.transform, typeof(TelemetryManager), typeof(RunTelemetryCollector));
            Node("RunSnapshots", game.transform, typeof(RunSnapshotService));
            Node("MenuManager", game.transform, typeof(MenuManager));

            Set(Get<CampaignBootstrap>(bootstrap), "_campaignConfig", Assets.Load<CampaignConfig>("Assets/Campaigns/CampaignConfig.json"));
            Set(Get<CampaignBootstrap>(bootstrap), "_mainMenuConfig", Assets.Load<MainMenuConfig>("Assets/Campaigns/MainMenuConfig.json"));
            Set(Get<GameContext>(context), "_accountData", Get<AccountData>(context));
            // One table per collection, in the order listed above.
            Set(Get<LocalizationManager>(localization), "_localizedStringTableList", StringTables.Select(Table).ToList());

            var items = Assets.Load<ItemRegistry>(ItemRegistryPath);
            Set(Get<GuildLogic>(guild), "_xpTable", Assets.Load<GuildExperienceTable>("Assets/Guild/GuildExperienceTable.json"));
            Set(Get<GuildLogic>(guild), "_vaultInventoryController", Inventory<GuildVaultInventoryController>(vault, items));
            Set(Get<GuildLogic>(guild), "_missionBackpackInventoryController", Inventory<GuildMissionBackpackInventoryController>(backpack, items));
            Set(Get<MarketManager>(market), "_stockInventoryController", Inventory<MarketInventoryController>(stock, items));
            Set(Get<MarketManager>(market), "_itemRegistry", items);

            var progression = Assets.Load<LevelProgression>("Assets/Player/LevelProgression.json");
            // All three modes share one progression asset.
            foreach (var mode in new[] { "_levelProgressionSingle", "_levelProgressionFloors", "_levelProgressionInfinite" })
            {
                Set(Get<ExperienceManager>(experience), mode, progression);
            }

            Set(Get<SettingsService>(settings), "_config", Assets.Load<SettingsConfig>("Assets/Settings/SettingsConfig.json"));
            Set(Get<SettingsService>(settings), "_audioMixer", Assets.Load<AudioMixer>("Assets/Audio/MainAudioMixer.json"));

            Set(Get<VersionCheckManager>(versionCheck), "_config", Assets.Load<VersionCheckConfig>("Assets/VersionCheck/VersionCheckConfig.json"));
            Set(Get<TelemetryManager>(telemetry), "_config", Assets.Load<TelemetryConfig>(Host.TelemetryConfigPath));
            Set(Get<TelemetryManager>(telemetry), "_runCollector", Get<RunTelemetryCollector>(telemetry));
            return game;
        }

        // An inventory: its controller over the container beside it, resolving items through the registry.
        internal static T Inventory<T>(GameObject node, ItemRegistry items) where T : InventoryControllerLogic
        {
            Set(Get<T>(node), "_itemContainer", Get<ItemContainer>(node));
            Set(Get<T>(node), "_itemRegistry", items);
            return Get<T>(node);
        }

        static LocalizedStringTable Table(string collection)
        {
            var table = new LocalizedStringTable();
            // The string converts to a table reference by collection name.
            Set(table, "m_TableReference", (TableReference)collection);
            return table;
        }

        // GlobalManager's references as the inspector holds them: each Component-typed serialized field gets the
        // scene's component of its type, and the asset-typed ones their assets.
        static void Wire(GlobalManager global, params GameObject[] roots)
        {
            // Passing true includes inactive objects. The order follows the roots as passed: game,
            // then canvas, then board.
            var components = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToList();
            foreach (var field in typeof(GlobalManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // Only fields marked [SerializeField] are filled. A public field without the
                // attribute is left as it is, and so is every field that is not a Component.
                if (field.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    // When several components fit, the first in that order wins. With none, the
                    // field keeps its value.
                    var component = components.FirstOrDefault(c => field.FieldType.IsInstanceOfType(c));
                    if (component != null)
                    {
                        field.SetValue(global, component);
                    }
                }
            }
            // These asset fields are not Components, so the loop skips them and they are set here.
            Set(global, "_cardDatabase", Assets.Load<CardDatabase>("Assets/Cards/CardDatabase.json"));
            Set(global, "_gameSettings", Assets.Load<GameSettings>("Assets/Game/GameSettings.json"));
            Set(global, "_runContentRegistry", Assets.Load<RunContentRegistry>("Assets/Dungeon/RunContentRegistry.json"));
        }
    }
}

// "DungeonScene", the game's main scene, as the build would hold it: the camera and event system, the "Game"
// root with GlobalManager and the services the start of the game uses (campaign bootstrap, context and account,
// localization, guild, telemetry, menus), and the canvas with the menu trees and the dialogs (Dungeon/DungeonCanvas.cs).
using System.Linq;
using System.Reflection;
using Campaigns;
using Game;
using Guild;
using Managers;
using Player;
using Telemetry;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityStandIn;
using static Example.SceneBuilder;

namespace Example
{
    static class DungeonScene
    {
        // The string table collections LocalizationManager registers by key prefix.
        static readonly string[] StringTables = { "ui_Texts" };

        public static void Build()
        {
            var camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            var events = Root("EventSystem", typeof(EventSystem));
            var game = BuildGame();
            var canvas = DungeonCanvas.Build(game.GetComponentInChildren<MenuManager>(true));

            Wire(game.GetComponentInChildren<GlobalManager>(true), game, canvas);

            camera.SetActive(true);
            events.SetActive(true);
            // The services wake in one tree, so [DefaultExecutionOrder] (CampaignBootstrap first) orders them.
            game.SetActive(true);
            canvas.SetActive(true);
        }

        static GameObject BuildGame()
        {
            var game = Root("Game");
            Node("GlobalManager", game.transform, typeof(GlobalManager));
            var bootstrap = Node("CampaignBootstrap", game.transform, typeof(CampaignBootstrap));
            var context = Node("GameContext", game.transform, typeof(GameContext), typeof(AccountData));
            var localization = Node("Localization", game.transform, typeof(LocalizationManager));
            var guild = Node("Guild", game.transform, typeof(GuildLogic));
            var vault = Node("Vault", guild.transform, typeof(Inventory.ItemContainer), typeof(GuildVaultInventoryController));
            var telemetry = Node("Telemetry", game.transform, typeof(TelemetryManager), typeof(RunTelemetryCollector));
            Node("MenuManager", game.transform, typeof(MenuManager));

            Set(Get<CampaignBootstrap>(bootstrap), "_campaignConfig", Assets.Load<CampaignConfig>("Assets/Campaigns/CampaignConfig.json"));
            Set(Get<GameContext>(context), "_accountData", Get<AccountData>(context));
            Set(Get<LocalizationManager>(localization), "_localizedStringTableList", StringTables.Select(Table).ToList());
            Set(Get<GuildLogic>(guild), "_xpTable", Assets.Load<GuildExperienceTable>("Assets/Guild/GuildExperienceTable.json"));
            Set(Get<GuildLogic>(guild), "_vaultInventoryController", Get<GuildVaultInventoryController>(vault));
            Set(Get<TelemetryManager>(telemetry), "_config", Assets.Load<TelemetryConfig>(Host.TelemetryConfigPath));
            Set(Get<TelemetryManager>(telemetry), "_runCollector", Get<RunTelemetryCollector>(telemetry));
            return game;
        }

        static LocalizedStringTable Table(string collection)
        {
            var table = new LocalizedStringTable();
            Set(table, "m_TableReference", (TableReference)collection);
            return table;
        }

        // GlobalManager's references as the inspector holds them: each Component-typed serialized field gets the
        // scene's component of its type, and the card database is its asset.
        static void Wire(GlobalManager global, params GameObject[] roots)
        {
            var components = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToList();
            foreach (var field in typeof(GlobalManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    var component = components.FirstOrDefault(c => field.FieldType.IsInstanceOfType(c));
                    if (component != null)
                    {
                        field.SetValue(global, component);
                    }
                }
            }
            Set(global, "_cardDatabase", Assets.Load<CardDatabase>("Assets/Cards/CardDatabase.json"));
        }
    }
}

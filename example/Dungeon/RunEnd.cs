// DungeonScene's end of a run, added to the board and canvas that DungeonBoard and DungeonCanvas build: the Crypt's
// second floor (the floor panel state a first-floor victory leads to), the Abyss's second objective (keep a starting
// room) and its level controller, the objectives, depth and turn on the HUD, the in-game menu's leave entry (a
// retreat) and the exploration summary page the menus push at the end of a run, and on the hub the guild's
// experience bar and each dungeon's deepest floor or depth reached.
using System.Collections.Generic;
using Enums;
using Game;
using Game.Experience;
using Game.Objective;
using Game.States;
using Inventory;
using Managers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class RunEnd
    {
        public static void Build(GameObject game, GameObject canvas, GameObject board)
        {
            var hud = board.transform.Find("Dungeon/HUD");
            BuildFloors(board.transform, hud);
            BuildAbyss(board.transform);
            BuildHud(hud, canvas.transform.Find("InGameMenu/Run"));
            BuildLeave(canvas.transform);
            BuildSummary(canvas.transform, game.GetComponentInChildren<MenuManager>(true));
            BuildHubRecords(canvas.transform);

            // A run earns experience for each tile it explores, and half as much again when it is won.
            var experience = game.GetComponentInChildren<ExperienceManager>(true);
            experience._experiencePerExploredTile = 20;
            experience._experiencePerDungeonCompletionBonusPerc = 50;
            // The guild receives less of it the further its level at the run's start is above the dungeon's tier.
            Set(experience, "_experienceTransferTable", Assets.Load<ExperienceTransferTable>("Assets/Game/ExperienceTransferTable.json"));
            Set(Get<GameSetupData>(board.transform.Find("Crypt").gameObject), "_tier", 1);
            Set(Get<GameSetupData>(board.transform.Find("Abyss").gameObject), "_tier", 2);
        }

        // The Crypt has two floors: a victory on the first shows the floor panel, whose exit builds the next floor
        // and explores it; a victory on the last ends the run.
        static void BuildFloors(Transform board, Transform hud)
        {
            Set(Get<GameSetupData>(board.Find("Crypt").gameObject), "_maxFloor", 2);
            var states = board.Find("States");
            var floorPanel = Node("FloorPanel", hud, typeof(Image));
            Localized(Text("Text", floorPanel.transform), "ui_hud_floor_cleared");
            floorPanel.SetActive(false);
            var nextLevel = DungeonBoard.State<GameStateNextDungeonLevel>("NextDungeonLevel", states.gameObject, GamePhaseEnum.SYSTEM);
            DungeonBoard.Panel(nextLevel, floorPanel, states.Find("Exploration").GetComponent<GameState>());
            var cryptStates = states.Find("CryptStates").GetComponent<GameStateSet>();
            Set(cryptStates, "_gameStateLastFloorVictory", cryptStates.GameStateVictory);
            Set(cryptStates, "_gameStateVictory", nextLevel);
        }

        // The Abyss also asks to keep a starting room: a shift that leaves none ends the run in defeat. Every second
        // shift takes it one level deeper and renews the card limits.
        static void BuildAbyss(Transform board)
        {
            var abyss = board.Find("Abyss");
            var keep = Node("KeepStartingRooms", abyss, typeof(GameObjectiveKeepStartingRooms));
            Set(Get<GameObjectiveKeepStartingRooms>(keep), "_descriptionLabel", "ui_objective_abyss_keep");
            var data = Get<GameSetupData>(abyss.gameObject);
            data.GameObjectiveList.Add(Get<GameObjectiveKeepStartingRooms>(keep));
            Set(data, "_shiftsPerDungeonLevel", 2);
            Set(data, "_shiftsPerCardLimitReset", 2);
            board.Find("Services").gameObject.AddComponent<InfiniteDungeonLevelController>();
        }

        // The objectives' rows; the turn, the dungeon level and the depth an infinite dungeon has sunk to: on the in-game
        // menu's first page, which MenuManager turns on at each game start, a restored one's too, after the run is set.
        static void BuildHud(Transform hud, Transform run)
        {
            var objectives = Get<GameObjectiveWidgetManager>(Node("Objectives", hud, typeof(GameObjectiveWidgetManager)));
            objectives._objectiveWidgetPrefab = Assets.Load<GameObject>("Assets/UI/ObjectiveWidget.json");
            objectives._positionReference = (RectTransform)Node("Top", objectives.transform).transform;

            var turn = Node("Turn", run, typeof(TurnNumberWidget));
            Localized(Text("Label", turn.transform), "ui_hud_turn");
            Set(Get<TurnNumberWidget>(turn), "_turnNumberText", Text("Value", turn.transform));

            var level = Node("DungeonLevel", run, typeof(DungeonLevelWidget));
            Localized(Text("Label", level.transform), "ui_hud_dungeon_level");
            Set(Get<DungeonLevelWidget>(level), "_valueText", Text("Value", level.transform));

            var depthMode = Node("DepthMode", run, typeof(EnabledOnGameMode));
            var depth = Node("Depth", depthMode.transform, typeof(DungeonDeepWidget));
            Localized(Text("Label", depth.transform), "ui_hud_depth");
            Set(Get<DungeonDeepWidget>(depth), "_valueText", Text("Value", depth.transform));
            Set(Get<EnabledOnGameMode>(depthMode), "_gameMode", GameModeMask.INFINITE);
            Set(Get<EnabledOnGameMode>(depthMode), "_objectToEnable", depth);
        }

        // On the in-game menu's pause page, leaving the dungeon: the run ends as a retreat.
        static void BuildLeave(Transform canvas)
        {
            var leave = Button("Leave", canvas.Find("InGameMenu/Pause"), null);
            var command = leave.gameObject.AddComponent<CommandLeaveGame>();
            Set(command, "_label", leave.transform.Find("Label").GetComponent<TMP_Text>());
            leave.onClick.AddListener(command.LeaveGame);
        }

        // The exploration summary: how the run ended, the experience it banked, what it did, the loot it brought
        // back, and the way back to the guild.
        static void BuildSummary(Transform canvas, MenuManager menus)
        {
            var page = Node("Summary", canvas.Find("InGameMenu"), typeof(Page));
            page.SetActive(false);
            Set(menus, "_explorationSummaryPage", Get<Page>(page));

            var outcome = Node("Outcome", page.transform, typeof(ExplorationOutcomeWidget));
            Set(Get<ExplorationOutcomeWidget>(outcome), "_text", Text("Text", outcome.transform));

            var experience = Node("Experience", page.transform, typeof(RunExperienceSummaryWidget));
            Set(Get<RunExperienceSummaryWidget>(experience), "_percentText", Text("Percent", experience.transform));
            Set(Get<RunExperienceSummaryWidget>(experience), "_transferredText", Text("Transferred", experience.transform));

            var metrics = new Dictionary<string, GameMetricsField>
            {
                { "ui_summary_tiles_placed", GameMetricsField.TotalTilePlaced },
                { "ui_summary_tiles_explored", GameMetricsField.TotalExploredTiles },
                { "ui_summary_floors", GameMetricsField.ExploredFloors },
                { "ui_summary_depth", GameMetricsField.ShiftedTiles },
            };
            foreach (var metric in metrics)
            {
                var row = Node(metric.Value.ToString(), page.transform, typeof(GameMetricsWidget));
                Localized(Text("Label", row.transform), metric.Key);
                Set(Get<GameMetricsWidget>(row), "_text", Text("Value", row.transform));
                Set(Get<GameMetricsWidget>(row), "_field", metric.Value);
            }

            // The loot's container and its controller sit on the in-game menu, live through the run so they hear the loot
            // banked before the page shows; the page's loot area shows the container's slots.
            var loot = Node("RunLoot", canvas.Find("InGameMenu"), typeof(ItemContainer), typeof(RunLootSummaryController));
            var area = MarketSection.Panel("Loot", page.transform, Get<ItemContainer>(loot), "ui_summary_loot");
            Set(Get<RunLootSummaryController>(loot), "_itemContainer", Get<ItemContainer>(loot));
            Set(Get<RunLootSummaryController>(loot), "_lootAreaObject", area);

            Button("ToGuild", page.transform, "ui_summary_to_guild").onClick.AddListener(menus.SwitchToMainMenu);
        }

        // On the hub: the guild's experience towards its next level, and under each dungeon the deepest floor (the
        // Crypt's) or depth (the Abyss's) a run has reached, its tier and, while the guild's level is above it, the share
        // of a run's experience the guild receives.
        static void BuildHubRecords(Transform canvas)
        {
            var hub = canvas.Find("MainMenu/Hub");
            var bar = Node("GuildXp", hub, typeof(GuildXpBarController));
            Localized(Text("Label", bar.transform), "ui_hub_guild_xp");
            Set(Get<GuildXpBarController>(bar), "_barImage", Get<Image>(Node("Bar", bar.transform, typeof(Image))));
            Set(Get<GuildXpBarController>(bar), "_currentXpText", Text("Current", bar.transform));
            Set(Get<GuildXpBarController>(bar), "_neededXpText", Text("Needed", bar.transform));

            foreach (var info in hub.GetComponentsInChildren<DungeonInfoController>(true))
            {
                Record<MaxExploredLevelWidget>(info, "Floors", "ui_hub_max_floor");
                Record<MaxExploredDeepWidget>(info, "Depth", "ui_hub_max_depth");
                var tier = Node("Tier", info.transform);
                Localized(Text("Label", tier.transform), "ui_hub_tier");
                Set(info, "_tierWidget", tier);
                Set(info, "_tierText", Text("Value", tier.transform));
                var transfer = Node("Transfer", info.transform);
                Set(info, "_tierTransferWidget", transfer);
                Set(info, "_tierTransferText", Text("Text", transfer.transform));
            }
        }

        static void Record<T>(DungeonInfoController info, string widget, string key) where T : Component
        {
            var node = info.transform.Find(widget);
            Localized(Text("Label", node), key);
            var record = node.gameObject.AddComponent<T>();
            Set(record, "_valueText", Text("Value", node));
            Set(record, "_dungeonInfoController", info);
        }
    }
}

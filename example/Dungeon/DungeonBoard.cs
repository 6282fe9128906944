// DungeonScene's run: the "Board" root with the run services, the player, the game states and the two dungeons the
// hub offers (the Crypt, a dungeon of floors, and the Abyss, an infinite one that shifts south), and under "Dungeon" (the
// GameManager's dungeon scene, shown while a run is on) the board, the decks, the hand and the HUD. The hub's explore
// entries and the in-game menu's save-and-leave entry are put on the canvas pages built by DungeonCanvas.
using System;
using System.Collections.Generic;
using Cards;
using Combat;
using DecksOfCards;
using Dungeon;
using DungeonTiles;
using Enums;
using Game;
using Game.Objective;
using Game.States;
using GameEvents;
using GameRules.StateConditions;
using Heroes;
using Interaction;
using Interaction.Actions;
using Inventory;
using Managers;
using Player;
using Stats;
using TMPro;
using Traits;
using UI;
using UI.Hero;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Visual.DungeonTileVisual;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class DungeonBoard
    {
        /// <summary>
        /// Build takes the game root, where it looks up GlobalManager and GameContext even on
        /// inactive children; the canvas, whose MainMenu/Hub and InGameMenu pages, and
        /// InGameMenu/Run, it finds by path; and the camera, which it places. If any of these is
        /// missing, a lookup returns null and the wiring fails. It returns the new "Board" root.
        /// </summary>
        public static GameObject Build(GameObject game, GameObject canvas, GameObject camera)
        {
            var board = Root("Board");
            // The camera looks down on the table from the south, so the pointer's ray meets the board where it points.
            camera.transform.SetPositionAndRotation(new Vector3(0, 70, -50), Quaternion.Euler(55, 0, 0));

            // Every run service sits on this one object, so each later Get<X>(services) here and
            // in the other builders reads the same instance; CardPlay, for one, takes
            // DungeonTileInteractionManager from it.
            var services = Node("Services", board.transform, typeof(GameManager), typeof(GameStarter), typeof(GameStateController),
                typeof(GameObjectiveSystem), typeof(CardManager), typeof(DungeonBuilder), typeof(DungeonTileBuilder),
                typeof(DungeonExploration), typeof(ActionPointsManager), typeof(DragController), typeof(AbortActionManager),
                typeof(GameEventManager), typeof(DungeonTileInteractionManager), typeof(CombatController), typeof(HeroManager), typeof(Visual.ColorsBoard), typeof(GameMetricsCollector),
                typeof(Buffs.BuffGlobalManager), typeof(DungeonStructureProcessor));
            // The list order is the order the heroes are offered in: Adventurer first, then Druid.
            Set(Get<HeroManager>(services), "_heroDefinitionList", new List<HeroDefinition> { Assets.Load<HeroDefinition>("Assets/Heroes/Adventurer.json"), Assets.Load<HeroDefinition>("Assets/Heroes/Druid.json") });
            // The prefab ActionPointsManager spawns as a floating number when action points
            // change.
            Set(Get<ActionPointsManager>(services), "_damageNumberPrefab", Assets.Load<DamageNumbersPro.DamageNumber>("Assets/Game/ActionPointNumber.json"));
            // Side walls: a placed tile's open sides that face a wall, a door or a grid wall get one (the tileset's model).
            Set(Get<DungeonStructureProcessor>(services), "_sideConnectionPositionTable", Assets.Load<SideConnectionPositionTable>("Assets/Dungeon/SideConnectionPositionTable.json"));
            // The one model used for every side wall the processor places.
            Set(Get<DungeonStructureProcessor>(services), "_wallPrefab", Assets.Load<GameObject>("Assets/Dungeon/Tiles/SideWall.json"));

            // The player's parts all share one object, so PlayerInstance is handed its sibling
            // components directly rather than searching for them.
            var player = Node("Player", board.transform, typeof(PlayerInstance), typeof(UnitStats), typeof(PlayerTraitTargetAdapter), typeof(TraitManager),
                typeof(ItemContainer), typeof(PlayerInventoryController), typeof(CardIdSet));
            Set(Get<PlayerInstance>(player), "_unitStats", Get<UnitStats>(player));
            Set(Get<PlayerInstance>(player), "_traitManager", Get<TraitManager>(player));
            Set(Get<PlayerInstance>(player), "_inventoryController", Get<PlayerInventoryController>(player));
            Set(Get<PlayerInventoryController>(player), "_itemRegistry", Assets.Load<ItemRegistry>("Assets/Items/ItemRegistry.json"));
            // The true argument lets the search reach inactive children, so GameContext is found
            // even while its object is switched off.
            Set(game.GetComponentInChildren<GameContext>(true), "_playerInstance", Get<PlayerInstance>(player));
            Set(game.GetComponentInChildren<GameContext>(true), "_gameMetricsCollector", Get<GameMetricsCollector>(services));

            // PlayerPointer falls back to the ActionNone on its own object; m_Actions is
            // PlayerInput's serialized field for the input actions asset it reads.
            var pointer = Node("Pointer", board.transform, typeof(ActionNone), typeof(PlayerPointer), typeof(PlayerInput));
            Set(Get<PlayerPointer>(pointer), "_actionNone", Get<ActionNone>(pointer));
            Set(Get<PlayerInput>(pointer), "m_Actions", Assets.Load<InputActionAsset>("Assets/Input/PointerActions.json"));

            // A single tileset, passed to both dungeons' setup data below.
            var tileset = Node("Tileset", board.transform, typeof(DungeonTileset));

            // Everything a run shows hangs under this node: the table, both decks, the HUD and the
            // play area. It is switched off once it is filled and is handed to GameManager as its
            // dungeon scene.
            var dungeon = Node("Dungeon", board.transform);
            var table = BuildTable(dungeon.transform);
            // The dungeon deck and the hand share the shape Deck builds and differ only in manager
            // type, deck id and the extras the hand gets below.
            var dungeonDeck = Deck("DungeonDeck", dungeon.transform, typeof(DungeonDeckManager), out var dungeonTop);
            Set(Get<DungeonDeckManager>(dungeonDeck), "_topCardPosition", dungeonTop);
            Set(Get<DungeonDeckManager>(dungeonDeck), "_deckOfCards", Get<DeckOfCards>(dungeonDeck));
            Set(Get<DungeonDeckManager>(dungeonDeck), "_deckOfCardsId", DeckOfCardsId.DUNGEON_DECK);
            var hand = Deck("Hand", dungeon.transform, typeof(PlayerDeckManager), out var handTop);
            hand.AddComponent<CardHandLayout>();
            Set(Get<PlayerDeckManager>(hand), "_topCardPosition", handTop);
            Set(Get<PlayerDeckManager>(hand), "_deckOfCards", Get<DeckOfCards>(hand));
            Set(Get<PlayerDeckManager>(hand), "_deckOfCardsId", DeckOfCardsId.PLAYER_DECK);
            Set(Get<PlayerDeckManager>(hand), "_cardHandLayout", Get<CardHandLayout>(hand));
            // The hand is pointed at through one key per card (Cards/HandHoverKeys), a card wide and long.
            var strip = hand.AddComponent<CardHandHoverStrip>();
            // The strip lays its keys out over the hand's Cards child, the same transform the hand
            // manager uses as its top card position.
            Set(strip, "_cardSpace", handTop);
            Set(strip, "_keyWidth", 1f);
            Set(strip, "_keyDepth", 1f);
            Set(Get<CardHandLayout>(hand), "_hoverStrip", strip);
            // Only the hand's deck loops its cards; the dungeon deck keeps its default.
            Set(Get<DeckOfCards>(hand), "_loopCards", true);
            // The HUD comes before the three builders that take hud.transform, and DungeonBuffs
            // searches the HUD for an EntityInfoView, so it runs after the encounters and card
            // play have filled the HUD. The three panels returned here go to the win, depth and
            // defeat states.
            var hud = BuildHud(dungeon.transform, out var winPanel, out var depthPanel, out var defeatPanel);
            DungeonEncounters.Build(services, hud.transform, camera);
            CardPlay.Build(game, services, dungeon.transform, hud.transform);
            DungeonBuffs.Build(player, hud.transform);
            // Switched off only after every child exists, so the whole subtree is in place before
            // the run turns it on.
            dungeon.SetActive(false);

            // GameManager reaches the deck managers, the board manager and the state and objective
            // systems only through these references.
            var gameManager = Get<GameManager>(services);
            Set(gameManager, "_dungeonScene", dungeon);
            Set(gameManager, "_dungeonDeckManager", Get<DungeonDeckManager>(dungeonDeck));
            Set(gameManager, "_playerDeckManager", Get<PlayerDeckManager>(hand));
            Set(gameManager, "_dungeonBoardManager", Get<DungeonBoardManager>(table));
            Set(gameManager, "_gameStateController", Get<GameStateController>(services));
            Set(gameManager, "_gameObjectiveSystem", Get<GameObjectiveSystem>(services));

            // Returns the restore state, which belongs to neither set and goes to GameStarter. The
            // two sets come back through the out parameters.
            var restore = BuildStates(board.transform, winPanel, depthPanel, defeatPanel, out var cryptStates, out var abyssStates);
            // The tag "crypt" gives the labels ui_dungeon_crypt, ui_dungeon_crypt_description and
            // ui_objective_crypt. Its objective is GameObjectiveExploreTile and its mode is
            // FLOORS.
            var crypt = BuildSetup("Crypt", board.transform, "crypt", GameModeEnum.FLOORS, "Assets/Dungeon/CryptBoard.json", cryptStates,
                Get<DungeonTileset>(tileset), typeof(GameObjectiveExploreTile));
            // The same tileset and state builder as the Crypt, but INFINITE, with the Abyss state
            // set and GameObjectiveOccupiedFirstRows.
            var abyss = BuildSetup("Abyss", board.transform, "abyss", GameModeEnum.INFINITE, "Assets/Dungeon/AbyssBoard.json", abyssStates,
                Get<DungeonTileset>(tileset), typeof(GameObjectiveOccupiedFirstRows));
            // The Crypt is the starter's default setup; each hub entry carries its own setup data,
            // which its widget holds.
            Set(Get<GameStarter>(services), "_gameSetupData", Get<GameSetupData>(crypt));
            Set(Get<GameStarter>(services), "_gameStateRestoreRun", restore);

            // Entries are made in argument order, Crypt and then Abyss.
            BuildHubEntries(canvas, Get<GameStarter>(services), Get<GameSetupData>(crypt), Get<GameSetupData>(abyss));
            // Needs the InGameMenu page with a MenuController and its Run child already on the
            // canvas.
            BuildLeaveEntry(canvas);
            return board;
        }

        // The board as a run uses it: the controller with its builders and containers, the manager and the movement.
        static GameObject BuildTable(Transform dungeon)
        {
            // All board behaviours share the Table object; the controller and the manager are then
            // given one another's sibling parts.
            var table = Node("Table", dungeon, typeof(DungeonBoardController), typeof(DungeonBoardManager), typeof(DungeonBoardMovement),
                typeof(DungeonExternalWallSpawner), typeof(DungeonGridWallController), typeof(DungeonTilePlacementController));
            // Four empty children: the base, the interaction-grid cells, the placed tiles and the
            // plane a dragged tile is placed against.
            var boardBase = Node("Base", table.transform);
            var grid = Node("InteractionGrid", table.transform);
            var tiles = Node("Tiles", table.transform);
            var plane = Node("PlacementPlane", table.transform);

            var controller = Get<DungeonBoardController>(table);
            Set(controller, "_boardBase", boardBase);
            Set(controller, "_interactionGridContainer", grid);
            Set(controller, "_dungeonTileContainer", tiles);
            Set(controller, "_interactionGridPrefab", Assets.Load<GameObject>("Assets/Dungeon/InteractionCell.json"));
            Set(controller, "_externalWallSpawner", Get<DungeonExternalWallSpawner>(table));
            Set(controller, "_dungeonTilePlacementController", Get<DungeonTilePlacementController>(table));
            Set(controller, "_gridWallController", Get<DungeonGridWallController>(table));
            Set(Get<DungeonTilePlacementController>(table), "_placementPlane", plane);
            Set(Get<DungeonExternalWallSpawner>(table), "_externalWallPrefab", Assets.Load<GameObject>("Assets/Dungeon/Tiles/ExternalWall.json"));
            Set(Get<DungeonExternalWallSpawner>(table), "_externalWallCornerPrefab", Assets.Load<GameObject>("Assets/Dungeon/Tiles/ExternalWallCorner.json"));
            Set(Get<DungeonGridWallController>(table), "_gridWallPrefab", Assets.Load<GameObject>("Assets/Dungeon/Tiles/GridWall.json"));
            // The manager drives the board only through the controller and the movement given
            // here.
            Set(Get<DungeonBoardManager>(table), "_dungeonBoardController", controller);
            Set(Get<DungeonBoardManager>(table), "_dungeonBoardMovement", Get<DungeonBoardMovement>(table));
            return table;
        }

        /// <summary>
        /// Creates the deck object with its manager type and a DeckOfCards, and returns through top
        /// its "Cards" child, where that deck's cards are laid.
        /// </summary>
        static GameObject Deck(string name, Transform parent, Type manager, out Transform top)
        {
            var deck = Node(name, parent, manager, typeof(DeckOfCards));
            top = Node("Cards", deck.transform).transform;
            return deck;
        }

        // The in-run HUD: action points (pulsing as they change), and the panels of the victory and defeat states.
        static GameObject BuildHud(Transform dungeon, out GameObject winPanel, out GameObject depthPanel, out GameObject defeatPanel)
        {
            // The HUD is a Canvas of its own under Dungeon, so it is shown and hidden with the
            // run.
            var hud = Node("HUD", dungeon, typeof(Canvas));
            var actionPoints = Node("ActionPoints", hud.transform, typeof(ActionPointWidget));
            Localized(Text("Label", actionPoints.transform), "ui_hud_action_points");
            var value = Text("Value", actionPoints.transform);
            Set(Get<ActionPointWidget>(actionPoints), "_valueText", value);
            // The same Text goes to the widget and to PulseEffect, so the pulse plays on the
            // number the widget writes.
            Set(actionPoints.AddComponent<PulseEffect>(), "_valueText", value);
            // Each panel starts hidden; its state shows it.
            winPanel = Panel("VictoryPanel", hud.transform, "ui_hud_victory");
            depthPanel = Panel("DepthPanel", hud.transform, "ui_hud_depth_reached");
            defeatPanel = Panel("DefeatPanel", hud.transform, "ui_hud_defeat");
            return hud;
        }

        /// <summary>
        /// Makes a hidden panel with an Image and one localized text. It differs from the other
        /// Panel overload, which wires a state, only by its parameter types.
        /// </summary>
        static GameObject Panel(string name, Transform parent, string key)
        {
            var panel = Node(name, parent, typeof(Image));
            Localized(Text("Text", panel.transform), key);
            panel.SetActive(false);
            return panel;
        }

        // The states of a run, wired as the state classes expect; each dungeon has its set, which differ in where a
        // victory leads: the Crypt's ends the run, the Abyss's shifts the board south and plays on. A continued run
        // starts in the restore state, which resumes in the card turn.
        static GameStateRestoreRun BuildStates(Transform board, GameObject winPanel, GameObject depthPanel, GameObject defeatPanel,
            out GameStateSet cryptStates, out GameStateSet abyssStates)
        {
            // Each state is its own child of States, so a state's extra components, such as a
            // timer or an action, sit on that state's object.
            var states = Node("States", board);
            var setup = State<GameStateSetup>("Setup", states, GamePhaseEnum.SYSTEM);
            var exploration = State<GameStateDungeonExploration>("Exploration", states, GamePhaseEnum.SYSTEM);
            var objectives = State<GameStateObjectivesCheck>("ObjectivesCheck", states, GamePhaseEnum.SYSTEM);
            var cardTurn = State<GameStateDungeonCardTurn>("DungeonCardTurn", states, GamePhaseEnum.DUNGEON_CARD_TURN);
            var placement = State<GameStateDungeonTilePlacement>("TilePlacement", states, GamePhaseEnum.DUNGEON_TILE_PLACEMENT);
            var blocked = State<GameStateBlockedExploration>("BlockedExploration", states, GamePhaseEnum.BLOCKED_EXPLORATION);
            var end = State<GameStateEndGame>("End", states, GamePhaseEnum.SYSTEM);
            var defeat = State<GameStateDefeat>("Defeat", states, GamePhaseEnum.SYSTEM);
            var victory = State<GameStateWin>("Victory", states, GamePhaseEnum.SYSTEM);
            // Victory and DepthReached are two separate GameStateWin objects; they differ only in
            // the panel and next state Panel gives them.
            var depth = State<GameStateWin>("DepthReached", states, GamePhaseEnum.SYSTEM);
            var shift = State<GameStateShiftDungeon>("ShiftDungeon", states, GamePhaseEnum.SYSTEM);
            var restore = State<GameStateRestoreRun>("RestoreRun", states, GamePhaseEnum.SYSTEM);

            // The loop of a run: setup to exploration to the objectives check, the card turn, tile
            // placement and back to exploration. Setup, exploration, shift and restore leave at
            // once; the check, the card turn and placement wait until they end themselves.
            Next(setup, exploration, true);
            Next(exploration, objectives, true);
            // Exploration branches to the blocked state instead, and a skipped card turn goes back
            // to the objectives check.
            Set(exploration, "_blockedExplorationState", blocked);
            Next(objectives, cardTurn, false);
            Next(cardTurn, placement, false);
            Set(cardTurn, "_turnSkippedState", objectives);
            Next(placement, exploration, false);
            // The action a click on empty board runs while exploration is blocked, added on the
            // blocked state's object.
            Set(blocked, "_clickOnVoidAction", blocked.gameObject.AddComponent<ActionShakeExplorationBlockingEncounters>());
            // End is the only state marked final and is given no next state.
            Set(end, "_final", true);
            // Defeat and both win states are passed as GameStateOpenPanel, so their classes must
            // derive from it. Defeat and Victory lead to End; DepthReached leads to the shift,
            // which goes back to exploration, so the Abyss keeps playing.
            Panel(defeat, defeatPanel, end);
            Panel(victory, winPanel, end);
            Panel(depth, depthPanel, shift);
            Next(shift, exploration, true);
            Next(restore, cardTurn, true);

            // The sets share every state object and differ only in the victory slot: Victory for
            // the Crypt, DepthReached for the Abyss.
            cryptStates = StateSet("CryptStates", states.transform, setup, exploration, victory, defeat, end);
            abyssStates = StateSet("AbyssStates", states.transform, setup, exploration, depth, defeat, end);
            return restore;
        }

        /// <summary>
        /// Adds the child with component T, sets its phase and returns that same component.
        /// </summary>
        internal static T State<T>(string name, GameObject states, GamePhaseEnum phase) where T : GameState
        {
            var state = Node(name, states.transform, typeof(T));
            Set(Get<T>(state), "_gamePhase", phase);
            return Get<T>(state);
        }

        /// <summary>
        /// Sets where the state goes next and whether it leaves as soon as it is entered.
        /// </summary>
        static void Next(GameState state, GameState next, bool immediately)
        {
            Set(state, "_nextState", next);
            Set(state, "_exitImmediately", immediately);
        }

        // A panel state shows its panel for two seconds, then goes on.
        internal static void Panel(GameStateOpenPanel state, GameObject panel, GameState next)
        {
            Set(state, "_statePanel", panel);
            Set(state, "_nextState", next);
            // The timer sits on the state's own object, and the array given holds only this timer,
            // so the two-second wait is the state's sole condition.
            var timer = state.gameObject.AddComponent<StateConditionTimer>();
            Set(timer, "_duration", 2f);
            Set(state, "_stateConditionArray", new StateCondition[] { timer });
        }

        /// <summary>
        /// Groups the states one dungeon needs in the slots GameStateSet names; the card turn,
        /// placement and the others are reached only through their next-state links.
        /// </summary>
        static GameStateSet StateSet(string name, Transform parent, GameState setup, GameState exploration, GameState victory,
            GameState defeat, GameState end)
        {
            var set = Get<GameStateSet>(Node(name, parent, typeof(GameStateSet)));
            Set(set, "_gameStateSetup", setup);
            Set(set, "_gameStateExploration", exploration);
            Set(set, "_gameStateVictory", victory);
            Set(set, "_gameStateDefeat", defeat);
            Set(set, "_gameStateEnd", end);
            return set;
        }

        // A dungeon the hub offers: its setup data with the board it is built from, its deck of tile cards (ten
        // corridors), the tile a shift brings in, and its objective.
        static GameObject BuildSetup(string name, Transform board, string tag, GameModeEnum mode, string setupBoard,
            GameStateSet states, DungeonTileset tileset, Type objective)
        {
            // The setup object carries its data and three sources, and the card source and the
            // objective are children of it.
            var setup = Node(name, board, typeof(GameSetupData), typeof(DungeonSource), typeof(CardSetSource), typeof(DungeonTileDefinition));
            var cards = Node("CorridorCards", setup.transform, typeof(CardSource));
            // The only card source holds the corridor card, and the tile definition lists only the
            // corridor prefab.
            Set(Get<CardSource>(cards), "_cardDefinition", Assets.Load<CardDefinition>("Assets/Cards/Dungeon/CorridorCard.json"));
            Set(Get<CardSetSource>(setup), "_cardSourceList", new List<CardSource> { Get<CardSource>(cards) });
            Set(Get<DungeonSource>(setup), "_gameMode", mode);
            Set(Get<DungeonSource>(setup), "_dungeonSetupBoard", Assets.Load<GameObject>(setupBoard));
            Set(Get<DungeonTileDefinition>(setup), "_dungeonTilePrefabList", new List<GameObject> { Assets.Load<GameObject>("Assets/Dungeon/Tiles/Corridor.json") });
            var goal = Node("Objective", setup.transform, objective);
            Set(Get<GameObjective>(goal), "_descriptionLabel", "ui_objective_" + tag);
            // An infinite dungeon's objective is met again after every shift, so it is weighed anew each time.
            Set(Get<GameObjective>(goal), "_enoughToTriggerVictory", mode == GameModeEnum.INFINITE);

            var data = Get<GameSetupData>(setup);
            Set(data, "_dungeonSetupTag", tag);
            Set(data, "_dungeonNameLabel", "ui_dungeon_" + tag);
            Set(data, "_dungeonDescriptionLabel", "ui_dungeon_" + tag + "_description");
            // Ten cards; the field name is given as it stands, with no underscore.
            Set(data, "numberOfDungeonCards", 10);
            Set(data, "_dungeonCardSetSource", Get<CardSetSource>(setup));
            Set(data, "_dungeonSetSource", Get<DungeonSource>(setup));
            Set(data, "_dungeonTileSet", tileset);
            Set(data, "_dungeonTileDefinition", Get<DungeonTileDefinition>(setup));
            Set(data, "_gameStateSet", states);
            Set(data, "_gameObjectiveList", new List<GameObjective> { Get<GameObjective>(goal) });
            return setup;
        }

        // On the hub page of the main menu, one entry per dungeon: its name and description, and the button that starts
        // a run there (or, with a run saved, the buttons that continue it or start over).
        static void BuildHubEntries(GameObject canvas, GameStarter starter, params GameSetupData[] dungeons)
        {
            // The path must exist on the canvas; the hero and the entries are all made as children
            // of it.
            var hub = canvas.transform.Find("MainMenu/Hub");
            // The hero who goes: the first one not locked, selected whenever the hub shows.
            var hero = Node("Hero", hub, typeof(HeroDetailController), typeof(HeroDetailPageController));
            Set(Get<HeroDetailController>(hero), "_nameText", Text("Name", hero.transform));
            Set(Get<HeroDetailPageController>(hero), "_heroDetailController", Get<HeroDetailController>(hero));
            Set(Get<HeroDetailPageController>(hero), "_updateSelectedHero", true);
            Set(Get<HeroDetailPageController>(hero), "_onlyAvailableHeroes", true);
            foreach (var data in dungeons)
            {
                // The entry is named after the setup object, so "Crypt" or "Abyss".
                var entry = Node(data.name, hub, typeof(DungeonInfoController), typeof(ExplorationWidgetController));
                var info = Get<DungeonInfoController>(entry);
                Set(info, "_dungeonName", Text("Name", entry.transform));
                Set(info, "_dungeonDescription", Text("Description", entry.transform));
                // Both the floors widget and the depth widget are made for every entry.
                Set(info, "_floorWidget", Node("Floors", entry.transform));
                Set(info, "_deepWidget", Node("Depth", entry.transform));
                var widget = Get<ExplorationWidgetController>(entry);
                Set(widget, "_dungeonInfoController", info);
                Set(widget, "_gameSetupData", data);
                Set(widget, "_gameStarter", starter);
                // Two containers, one for a saved run (Continue and Explore) and one for none
                // (Explore only). Both Explore buttons call RequestNewRun, and the widget is given
                // both containers.
                var saved = Node("Saved", entry.transform);
                Button("Continue", saved.transform, "ui_continue_run").onClick.AddListener(widget.RequestContinueRun);
                Button("Explore", saved.transform, "ui_explore").onClick.AddListener(widget.RequestNewRun);
                var fresh = Node("New", entry.transform);
                Button("Explore", fresh.transform, "ui_explore").onClick.AddListener(widget.RequestNewRun);
                Set(widget, "_withSnapshotContainer", saved);
                Set(widget, "_noSnapshotContainer", fresh);
            }
        }

        // On the in-game menu's first page, the button that opens its pause page, with the entry that saves the run and
        // goes back to the hub (greyed while the run cannot be saved) and the way back to the run.
        static void BuildLeaveEntry(GameObject canvas)
        {
            // GetComponent throws here if InGameMenu is missing, since Find then returns null.
            var menu = canvas.transform.Find("InGameMenu").GetComponent<MenuController>();
            // The page is hidden until the Pause button pushes it onto the menu's stack.
            var pause = Node("Pause", menu.transform, typeof(Page));
            pause.SetActive(false);
            // DungeonAudio looks this button up by the path InGameMenu/Run/Pause, so this name and
            // that path go together.
            Button("Pause", canvas.transform.Find("InGameMenu/Run"), "ui_menu_pause").onClick.AddListener(() => menu.PushPage(Get<Page>(pause)));
            var save = Button("SaveAndExit", pause.transform, "ui_menu_save_and_exit");
            // The CommandPauseRun lives on the button's own object, and its PauseRun is the click
            // handler.
            save.onClick.AddListener(save.gameObject.AddComponent<CommandPauseRun>().PauseRun);
            // Back pops the pause page and returns to the page below it.
            Button("Back", pause.transform, "ui_back").onClick.AddListener(menu.PopPage);
        }
    }
}

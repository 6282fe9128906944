// DungeonScene's quests: the QuestManager beside the services, with the story quests and quests of Assets/Quests/ as
// its children, and the display container of the rewards a shown quest pays; the two quest overlays (the root menu's
// and the campaign's), each the box with its title, description, rewards and two action buttons. The root menu offers
// the account-wide welcome quest before its entries; the hub offers the guild's opening quest, whose turn-in registers
// the guild and asks its name on the guild card (GuildNameController), and the Dungeons tab carries its alert. The
// Quests tab shows the quests' objectives and offers each report quest once its quest is done, and the guild hall
// once the guild's prestige allows. The witch's quest (the Crypt's) shows her portrait (the story's character) on its
// report, which opens the library, and on her next quest, which starts a run in the Abyss. Gates: the library's Upgrade
// tab waits on her quest, the hub's Abyss on the guild's prestige 2. The Alchemy tab's alchemist, once the guild is
// registered, teaches one of two recipes.
using System.Collections.Generic;
using Characters;
using Game;
using Guild.Alchemy;
using Inventory;
using Quests;
using Quests.Objectives;
using TMPro;
using Tutorial;
using UI;
using UI.Inventory;
using UI.RootMenu;
using UI.Tabs;
using UI.Positioning;
using UI.Tooltip;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class QuestSection
    {
        const string SlotPrefab = "Assets/UI/Inventory/InventorySlot.json";

        public static void Build(GameObject game, GameObject canvas, GameObject board)
        {
            var manager = Get<QuestManager>(Node("Quests", game.transform, typeof(QuestManager)));
            Characters(game);
            var rewards = Get<ItemContainer>(Node("Rewards", manager.transform, typeof(ItemContainer)));
            Set(rewards, "_slotCount", 4);
            var root = canvas.transform.Find("RootMenu");
            var main = canvas.transform.Find("MainMenu");
            Set(manager, "_rootOverlayController", Overlay(root, rewards));
            Set(manager, "_overlayController", Overlay(main, rewards));

            // The welcome stands before the root menu's entries; its second ending skips the tutorials.
            var welcome = Load<StoryQuest>("Welcome", manager.transform);
            Set(Get<RootMenuController>(root.gameObject), "_welcomeQuest", welcome);
            Section("Welcome", root, welcome, null);
            Get<StoryActionsChoice>(welcome.gameObject).OnSecondaryChosen.AddListener(game.GetComponentInChildren<TutorialManager>(true).SkipAllTutorials);

            var opening = Load<StoryQuest>("GuildOpening", manager.transform);
            Section("Opening", main.Find("Hub"), opening, null);
            GuildName(main.Find("Hub/GuildInfo/Registered"), opening);
            var alert = Node("Alert", main.Find("Tabs/Dungeons"), typeof(QuestAlertWidget));
            Set(Get<QuestAlertWidget>(alert), "_storyQuests", new[] { opening });
            Set(Get<QuestAlertWidget>(alert), "_alertWidgetPrefab", Assets.Load<GameObject>("Assets/UI/QuestAlert.json"));

            var page = HubTabs.Add(canvas.transform, "Quests", "ui_hub_tab_quests").transform;
            var quests = Node("Board", page, typeof(CanvasGroup), typeof(InteractableWhileQuestCompleted));
            Set(Get<InteractableWhileQuestCompleted>(quests), "_questId", opening.Id);
            Set(Get<InteractableWhileQuestCompleted>(quests), "_canvasGroup", Get<CanvasGroup>(quests));
            // Until the charter is signed a notice over the greyed board says why.
            var status = page.gameObject.AddComponent<EnableOnQuestCompletion>();
            Set(status, "_quests", new List<StoryQuest> { opening });
            Set(status, "_gameObjectsEnableIfNotCompleted", new List<GameObject> { Localized(Text("Unregistered", page), "ui_quests_unregistered").gameObject });
            var abyss = Load<Quest>("AbyssDepths", manager.transform);
            var abyssSetup = Get<GameSetupData>(board.transform.Find("Abyss").gameObject);
            Set(abyss.GetComponentInChildren<QuestObjectiveExploreDeep>(true), "_gameSetupDataReference", abyssSetup);
            var crypt = Load<Quest>("CryptDelve", manager.transform);
            var cryptSetup = Get<GameSetupData>(board.transform.Find("Crypt").gameObject);
            Set(crypt.GetComponentInChildren<QuestObjectiveExploreLevel>(true), "_gameSetupDataReference", cryptSetup);
            Set(crypt.GetComponentInChildren<QuestObjectiveDungeonCompletion>(true), "_gameSetupDataToBeExplored", cryptSetup);
            Set(crypt.GetComponentInChildren<QuestObjectiveEncounterInteraction>(true), "_gameSetupDataReference", cryptSetup);
            // The sections share the overlay and the last one opened shows: the hall, which may wait on gold, comes first so
            // that it hides no report.
            var hall = Load<StoryQuest>("GuildHall", manager.transform);
            Section("GuildHall", page, hall, hall.transform.Find("Gate").GetComponent<RequirementPack>());
            foreach (var quest in new[] { abyss, Load<Quest>("GemHoard", manager.transform), crypt })
            {
                Widget(quests.transform, quest);
                Section(quest.name + "Report", page, quest.transform.Find("Report").GetComponent<StoryQuest>(), quest.transform.Find("Gate").GetComponent<RequirementPack>());
            }
            // Once the Crypt's report is claimed, the witch sends the guild down the Abyss: the run starts from her button.
            var descend = crypt.transform.Find("Descend");
            Set(Get<StoryActionsExploreDungeon>(descend.gameObject), "_gameSetupData", abyssSetup);
            Set(Get<StoryActionsExploreDungeon>(descend.gameObject), "_gameStarter", board.GetComponentInChildren<GameStarter>(true));
            Section("CryptDelveDescend", page, Get<StoryQuest>(descend.gameObject), crypt.transform.Find("DescendGate").GetComponent<RequirementPack>());

            // Once the guild is registered, the Alchemy tab's alchemist teaches the recipe her lesson's ending chooses.
            var lesson = Load<StoryQuest>("AlchemistLesson", manager.transform);
            Set(lesson.GetComponentInChildren<RequirementQuests>(true), "storyQuestList", new List<StoryQuest> { opening });
            Section("Lesson", main.Find("Alchemy"), lesson, lesson.transform.Find("Gate").GetComponent<RequirementPack>());
            var alchemy = game.GetComponentInChildren<AlchemyCraftingLogic>(true);
            Get<StoryActionsChoice>(lesson.gameObject).OnPrimaryChosen.AddListener(() => alchemy.AddRecipe(Assets.Load<RecipeDefinition>("Assets/Resources/Alchemy/GemPowder.json")));
            Get<StoryActionsChoice>(lesson.gameObject).OnSecondaryChosen.AddListener(() => alchemy.AddRecipe(Assets.Load<RecipeDefinition>("Assets/Resources/Alchemy/WaygateStone.json")));
        }

        // The story's character, whose portrait the overlay shows beside her quests (Assets/Characters/).
        static void Characters(GameObject game)
        {
            var entry = new CharacterEntry { Id = CharacterId.STREGHETTA, Character = Assets.Load<Character>("Assets/Characters/Streghetta.json") };
            Set(game.GetComponentInChildren<CharacterManager>(true), "_characters", new List<CharacterEntry> { entry });
        }

        // Once the library is built: the Crypt's report sends the guild to the library's Upgrade tab, in place of the
        // Quests page.
        public static void Link(GameObject game, GameObject canvas)
        {
            var main = canvas.transform.Find("MainMenu");
            var action = game.transform.Find("Quests/CryptDelve/Report").GetComponent<StoryActionsOpenMenuPage>();
            Set(action, "_menuController", main.GetComponent<MenuController>());
            Set(action, "_pageToOpen", main.Find("Library").GetComponent<Page>());
            Set(action, "_tabToSelect", main.Find("Library/Tabs/Upgrade").GetComponent<TabElement>());

            // Until the witch's quest is done the library's Upgrade tab is greyed, with its message beside it.
            var tabs = main.Find("Library/Tabs");
            var upgrades = tabs.gameObject.AddComponent<EnabledOnQuestCompleted>();
            Set(upgrades, "_quest", game.transform.Find("Quests/CryptDelve").GetComponent<Quest>());
            Set(upgrades, "_buttonToEnable", tabs.Find("Upgrade").GetComponent<Button>());
            Set(upgrades, "_enableOnQuestNotComplete", Localized(Text("Locked", tabs), "ui_library_upgrade_locked").gameObject);

            // The Abyss opens to a guild of prestige 2: below it, a lock lies over its Explore, whose tooltip lists what
            // is missing.
            var abyss = main.Find("Hub/Abyss/New");
            var gate = Node("Gate", abyss.parent, typeof(RequirementGuildLevel), typeof(RequirementPack));
            Set(Get<RequirementGuildLevel>(gate), "_requiredGuildLevel", 2);
            Set(Get<RequirementGuildLevel>(gate), "_descriptionLocalizationKey", "quest_requirement_guild_level");
            Set(Get<RequirementPack>(gate), "requirementList", new List<Requirement> { Get<RequirementGuildLevel>(gate) });
            var locked = Node("Locked", abyss, typeof(Image), typeof(TooltipDataAdapterGeneric), typeof(UIAdaptivePositioning), typeof(TooltipTrigger));
            Set(Get<TooltipTrigger>(locked), "_tooltipType", TooltipType.Generic);
            Set(Get<TooltipTrigger>(locked), "_tooltipDataAdapter", Get<TooltipDataAdapterGeneric>(locked));
            Set(Get<TooltipTrigger>(locked), "_tooltipPositioning", Get<UIAdaptivePositioning>(locked));
            var lockGate = abyss.gameObject.AddComponent<EnabledOnRequirementsAchived>();
            Set(lockGate, "_requirementPackList", new List<RequirementPack> { Get<RequirementPack>(gate) });
            Set(lockGate, "_buttonToEnable", abyss.Find("Explore").GetComponent<Button>());
            Set(lockGate, "_enableOnRequirementsNotAchieved", locked);
            Set(lockGate, "_tooltipTitleLabel", "ui_locked_requirements");
        }

        // A quest asset of Assets/Quests/, instanced under the manager: the story quest T on its root, or its Quest.
        static T Load<T>(string name, Transform manager) where T : Component
        {
            var quest = Object.Instantiate(Assets.Load<GameObject>($"Assets/Quests/{name}.json"), manager);
            quest.name = name;
            return quest.GetComponent<T>();
        }

        // A section offering its story quest while the gate (if any) is open.
        static void Section(string name, Transform parent, StoryQuest quest, RequirementPack gate)
        {
            var section = Get<QuestSectionController>(Node(name, parent, typeof(QuestSectionController)));
            Set(section, "_storyQuests", new[] { quest });
            Set(section, "_activationRequirements", gate == null ? new RequirementPack[0] : new[] { gate });
            Set(section, "_uiElementsToDisableIfAnActiveQuest", new GameObject[0]);
            Set(section, "_uiElementsToEnableIfAnActiveQuest", new GameObject[0]);
            Set(section, "_uiButtonsToEnableIfAnActiveQuest", new Button[0]);
            Set(section, "_uiButtonsToDisableIfAnActiveQuest", new Button[0]);
        }

        // The overlay, authored hidden: the avatar, and the box with the title, the description (typed out, beside its
        // hidden copy that sizes the box), the reward row (the item slots over the display container, and the views of
        // experience and cards) and the two buttons, the ongoing (or second choice) and the completing one.
        static QuestOverlayController Overlay(Transform menu, ItemContainer rewards)
        {
            var overlay = Node("QuestOverlay", menu, typeof(QuestOverlayController));
            var controller = Get<QuestOverlayController>(overlay);
            Set(controller, "_characterImage", Get<Image>(Node("Avatar", overlay.transform, typeof(Image))));
            var box = Node("Box", overlay.transform, typeof(Image)).transform;
            Set(controller, "_questBoxRect", (RectTransform)box);
            Set(controller, "_questTitleText", Text("Title", box));
            Set(controller, "_questDescriptionText", Text("Description", box));
            var fitter = Text("Fitter", box);
            fitter.enabled = false;
            Set(controller, "_questDescriptionTextSizeFitter", fitter);

            var area = Node("Rewards", box);
            Set(controller, "_rewardAreaObject", area);
            Set(controller, "_rewardItemContainer", rewards);
            var items = Node("Items", area.transform, typeof(InventoryController));
            Set(Get<InventoryController>(items), "_itemContainer", rewards);
            Set(Get<InventoryController>(items), "_slotPrefab", Assets.Load<GameObject>(SlotPrefab));
            Set(Get<InventoryController>(items), "_slotArea", (RectTransform)items.transform);
            Set(Get<InventoryController>(items), "_slotAreaContainer", (RectTransform)area.transform);
            Set(controller, "_cardRewardSlotArea", (RectTransform)Node("Other", area.transform).transform);
            Set(controller, "_cardRewardSlotPrefab", Assets.Load<GameObject>(SlotPrefab));

            var ongoing = Button("Ongoing", box, null);
            Set(controller, "_actionButtonOngoing", ongoing);
            Set(controller, "_ongoingActionButtonText", ongoing.transform.Find("Label").GetComponent<TMP_Text>());
            ongoing.onClick.AddListener(controller.OnOngoingActionButtonClicked);
            var complete = Button("Complete", box, null);
            Set(controller, "_actionButtonCompleted", complete);
            Set(controller, "_completedActionButtonText", complete.transform.Find("Label").GetComponent<TMP_Text>());
            complete.onClick.AddListener(controller.OnCompletedActionButtonClicked);
            overlay.SetActive(false);
            return controller;
        }

        // On the registered guild card, the name's editor: its input field (hidden until editing) and Rename, which
        // opens once the guild is registered. Signing the opening quest's charter opens it too.
        static void GuildName(Transform registered, StoryQuest opening)
        {
            var node = Node("Name", registered, typeof(GuildNameController));
            var controller = Get<GuildNameController>(node);
            Set(controller, "_guildNameText", registered.Find("GuildName").GetComponent<TMP_Text>());
            var input = Node("Input", node.transform, typeof(Image), typeof(TMP_InputField));
            var field = Get<TMP_InputField>(input);
            field.textComponent = Text("Text", input.transform);
            field.characterLimit = 24;
            field.onEndEdit.AddListener(_ => controller.OnEndEdit());
            Set(controller, "_inputGameObject", input);
            Set(controller, "_inputText", field.textComponent);
            Set(controller, "_placeholderText", Localized(Text("Placeholder", input.transform), "ui_hub_guild_name_placeholder"));

            var rename = Button("Rename", node.transform, "ui_hub_guild_rename");
            rename.onClick.AddListener(controller.ToggleEditing);
            var activator = rename.gameObject.AddComponent<QuestButtonActivator>();
            Set(activator, "_storyQuests", opening);
            Set(activator, "_enableOnTheseStatuses", Enums.QuestStatus.Completed);
            Get<StoryActionsChoice>(opening.gameObject).OnPrimaryChosen.AddListener(controller.ToggleEditing);
        }

        // A quest's description with a row for each of its objectives.
        static void Widget(Transform board, Quest quest)
        {
            var widget = Get<QuestWidget>(Node(quest.name, board, typeof(QuestWidget)));
            Set(widget, "_quest", quest);
            Set(widget, "_descriptionText", Text("Description", widget.transform));
            Set(widget, "_questObjectiveWidgetPrefab", Assets.Load<GameObject>("Assets/UI/QuestObjectiveWidget.json").GetComponent<QuestObjectiveWidget>());
            Set(widget, "_questObjectiveFirstPosition", Node("Objectives", widget.transform).transform);
        }
    }
}

// DungeonScene's interface beyond the menus and dialogs: the labels the widgets translate through, the tooltips on the
// hub's dungeon entries, the way out of the campaign, the hero's background on the hub, the run
// HUD's phase, experience, gold and announcements, and the board's entity hover.
using Enums;
using Stats;
using TMPro;
using UI;
using UI.Hero;
using UI.Positioning;
using UI.Tooltip;
using UnityEngine;
using UnityEngine.UI;
using Visual;
using static Example.SceneBuilder;

namespace Example
{
    static class DungeonInterface
    {
        public static void Build(GameObject game, GameObject canvas, GameObject board)
        {
            BuildLabels(game.transform);
            var hub = canvas.transform.Find("MainMenu/Hub");
            foreach (var dungeon in new[] { "crypt", "abyss" })
            {
                var entry = hub.Find(char.ToUpper(dungeon[0]) + dungeon.Substring(1));
                Tooltip(entry.Find("New/Explore").gameObject, "ui_dungeon_" + dungeon, "ui_objective_" + dungeon);
            }
            // The way back to the root menu, behind the fade.
            Button("LeaveCampaign", hub, "ui_leave_campaign").onClick.AddListener(hub.gameObject.AddComponent<CommandLeaveCampaign>().LeaveCampaign);
            Set(hub.Find("Hero").GetComponent<HeroDetailController>(), "_backgroundManager", canvas.GetComponentInChildren<BackgroundManager>(true));
            BuildHud(board.transform.Find("Dungeon/HUD"));
            BuildEntityHover(board.transform);
        }

        // The labels of the game phases, the cards' types and tags, the stats, the resources and the entity families, each by the
        // localization key of its name.
        static void BuildLabels(Transform game)
        {
            var labels = Get<GlobalLabels>(Node("Labels", game, typeof(GlobalLabels)));
            foreach (var label in new[] { "PHASE_DUNGEON_CARD_TURN", "PHASE_COMBAT_TURN", "PHASE_DUNGEON_TILE_PLACEMENT", "PHASE_BLOCKED_EXPLORATION",
                "PHASE_DUNGEON_TILE_INTERACTION", "CARD_TAG_COMBO", "CARD_TAG_AFFLICTION", "CARD_TAG_SNAP", "CARD_TAG_SACRIFICE", "CARD_TAG_SPROUT",
                "CARD_TYPE_DUNGEON_TILE", "CARD_TYPE_DUNGEON_SPELL", "CARD_TYPE_COMBAT_SPELL", "CARD_TYPE_PLAYER_SPELL" })
            {
                Set(labels, "_" + label, "ui_" + label.ToLowerInvariant());
            }
            // The stats' and resources' names, which the damage and gain numbers and the stat widgets show.
            foreach (var stat in new[] { "HP_BASE", "HP_PER_LEVEL", "HP_MAX", "ARMOR_BASE", "ARMOR_PER_LEVEL", "ARMOR_MAX", "ACTION_POINT_MAX",
                "CURRENT_ACTION_POINT", "WEAPONS_MAX", "KEYS_MAX" })
            {
                Set(labels, "_" + stat, "ui_stat_" + stat.ToLowerInvariant());
            }
            Set(labels, "_HP_CURRENT", "ui_stat_hp");
            Set(labels, "_ARMOR_CURRENT", "ui_stat_armor");
            foreach (var resource in new[] { "GOLD", "UNREGISTERED_COINS", "GOLDEN_KEYS", "SILVER_KEYS", "IRON_KEYS", "DUNGEON_KEYS", "WEAPONS",
                "RED_CRYSTALS", "AZURE_CRYSTALS", "GEMS" })
            {
                Set(labels, "_" + resource, "ui_resource_" + resource.ToLowerInvariant());
            }
            // The entity families' names, which the item tooltips and the recipe detail show.
            foreach (var family in new[] { "KEYS", "COINS", "DOORS", "WEAPONS", "CREATURES", "TRAPS", "MATERIALS", "ARTIFACTS", "CHESTS", "QUEST_ITEMS" })
            {
                Set(labels, "_FAMILY_" + family, "ui_family_" + family.ToLowerInvariant());
            }
        }

        // A generic tooltip on a UI element, its name and text given by localization keys, placed above the element.
        static void Tooltip(GameObject target, string nameKey, string textKey)
        {
            var adapter = target.AddComponent<TooltipDataAdapterGeneric>();
            Set(adapter, "_tooltipName", nameKey);
            Set(adapter, "_tooltipText", textKey);
            Set(adapter, "_useLocalization", true);
            var positioning = target.AddComponent<UIAdaptivePositioning>();
            Set(positioning, "_side", UIPositioningSide.Top);
            Set(positioning, "_distance", 10);
            var trigger = target.AddComponent<TooltipTrigger>();
            Set(trigger, "_tooltipType", TooltipType.Generic);
            Set(trigger, "_tooltipDataAdapter", adapter);
            Set(trigger, "_tooltipPositioning", positioning);
        }

        // The board's hover: the pointer's ray picks a game entity (or a buff bubble), whose tooltip shows in the entity panel.
        static void BuildEntityHover(Transform board)
        {
            var hover = Node("EntityHover", board, typeof(TooltipDataAdapterGameEntity), typeof(UIAdaptivePositioning), typeof(TooltipTrigger),
                typeof(GameEntityHoverController));
            Set(Get<UIAdaptivePositioning>(hover), "_side", UIPositioningSide.Right);
            Set(Get<UIAdaptivePositioning>(hover), "_distance", 10);
            Set(Get<TooltipTrigger>(hover), "_tooltipType", TooltipType.GameEntity);
        }

        // The run's counters beside the action points, level and turn: each a translated label and the widget's value.
        static void BuildHud(Transform hud)
        {
            Set(Widget<GamePhaseWidget>("Phase", hud, "ui_hud_phase", out var phase), "_valueText", phase);
            Set(Widget<MaxApCounterWidget>("Experience", hud, "ui_hud_experience", out var xp), "_statValueText", xp);
            var gold = Widget<ResourceWidget>("Gold", hud, "ui_hud_gold", out var goldValue);
            Set(gold, "_resourceValueText", goldValue);
            Set(gold, "_resourceType", ResourceTypeEnum.GOLD);

            // What the run announces over the board: the last floor reached, the run's success secured, a level gained.
            var announcements = Node("Announcements", hud, typeof(LastFloorVisualManager), typeof(SuccessSecuredVisualManager), typeof(LevelUpVisualManager));
            var prefab = UnityStandIn.Assets.Load<DamageNumbersPro.DamageNumber>("Assets/UI/Announcement.json");
            var spawn = (RectTransform)announcements.transform;
            Set(Get<LastFloorVisualManager>(announcements), "_spawnPosition", spawn);
            Set(Get<LastFloorVisualManager>(announcements), "_damageNumberPrefab_UI", prefab);
            Set(Get<SuccessSecuredVisualManager>(announcements), "_spawnPosition", spawn);
            Set(Get<SuccessSecuredVisualManager>(announcements), "_damageNumberPrefab_UI", prefab);
            Set(Get<LevelUpVisualManager>(announcements), "_levelUpSpawnPosition", spawn);
            Set(Get<LevelUpVisualManager>(announcements), "_damageNumberPrefab_UI", prefab);
            Set(Get<LevelUpVisualManager>(announcements), "_messageLabel", "ui_level_up");
        }

        static T Widget<T>(string name, Transform hud, string key, out TMP_Text value) where T : Component
        {
            var widget = Node(name, hud, typeof(T));
            Localized(Text("Label", widget.transform), key);
            value = Text("Value", widget.transform);
            return Get<T>(widget);
        }
    }
}

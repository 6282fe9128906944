// The views a run's encounters use, as DungeonScene holds them on the run's HUD: the player's HP, the combat panel
// (the engaged creature's EntityInfoView with its name, description and stats, and the Engage and Retreat
// buttons), the tile-interaction panel, and the game-event and damage-number services on the run's services.
using Combat;
using Managers;
using Stats;
using UI;
using UnityEngine;
using static Example.SceneBuilder;

namespace Example
{
    static class DungeonEncounters
    {
        public static void Build(GameObject services, Transform hud)
        {
            var hp = Node("Hp", hud, typeof(HpWidget));
            Localized(Text("Label", hp.transform), "ui_hud_hp");
            Set(Get<HpWidget>(hp), "_valueText", Text("Value", hp.transform));

            var combat = Get<CombatController>(services);
            var panel = Node("CombatPanel", hud, typeof(CombatPanelController));
            var info = Node("Info", panel.transform, typeof(EntityInfoView));
            var name = Node("Name", info.transform, typeof(StringWidget));
            Set(Get<StringWidget>(name), "_statValueText", Text("Text", name.transform));
            var stats = Node("Stats", info.transform);
            Set(Get<EntityInfoView>(info), "_nameWidget", Get<StringWidget>(name));
            Set(Get<EntityInfoView>(info), "_descriptionText", Text("Description", info.transform));
            Set(Get<EntityInfoView>(info), "_statBlockObject", stats);
            Set(Get<EntityInfoView>(info), "_statWidgets", new[] { Stat("Hp", stats.transform, StatID.HP_CURRENT), Stat("Armor", stats.transform, StatID.ARMOR_CURRENT) });
            var buttons = Node("Buttons", panel.transform);
            Button("Engage", buttons.transform, "ui_combat_engage").onClick.AddListener(combat.ExecuteCombat);
            Button("Retreat", buttons.transform, "ui_combat_retreat").onClick.AddListener(combat.UICloseCombatPanel);
            Set(Get<CombatPanelController>(panel), "_entityInfoView", Get<EntityInfoView>(info));
            Set(Get<CombatPanelController>(panel), "_buttonsContainer", buttons.transform);
            panel.SetActive(false);
            Set(combat, "_combatPanelController", Get<CombatPanelController>(panel));
        }

        static StatWidget Stat(string name, Transform parent, StatID stat)
        {
            var widget = Node(name, parent, typeof(StatWidget));
            Localized(Text("Label", widget.transform), "ui_stat_" + name.ToLowerInvariant());
            Set(Get<StatWidget>(widget), "_statValueText", Text("Value", widget.transform));
            Set(Get<StatWidget>(widget), "_statID", stat);
            return Get<StatWidget>(widget);
        }
    }
}

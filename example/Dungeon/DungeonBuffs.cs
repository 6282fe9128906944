// The buffs, traits and stats of a run, as DungeonScene holds them: the player's buff manager with its target adapter,
// the HUD's buff panel (one widget per buff, its duration bar, and its tooltip), the player's maximum HP on the
// HUD, and the trait lines of the combat panel's EntityInfoView.
using Buffs;
using Stats;
using UI;
using UI.Buffs;
using UnityEngine;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class DungeonBuffs
    {
        public static void Build(GameObject player, Transform hud)
        {
            // The adapter first: BuffManager's Awake looks for it.
            player.AddComponent<PlayerBuffTargetAdapter>();
            player.AddComponent<BuffManager>();

            var panel = Node("Buffs", hud, typeof(BuffPanelController));
            Set(Get<BuffPanelController>(panel), "_buffWidgetArea", Node("Area", panel.transform).GetComponent<RectTransform>());

            var maxHp = Node("MaxHp", hud, typeof(PlayerStatWidget));
            Localized(Text("Label", maxHp.transform), "ui_stat_hp_max");
            Set(Get<PlayerStatWidget>(maxHp), "_statValueText", Text("Value", maxHp.transform));
            Set(Get<PlayerStatWidget>(maxHp), "_statID", StatID.HP_MAX);

            var info = hud.GetComponentInChildren<EntityInfoView>(true);
            var traits = Node("Traits", info.transform);
            Set(info, "_traitLinePrefab", Assets.Load<TraitLineView>("Assets/UI/TraitLine.json"));
            Set(info, "_traitLineContainer", traits.transform);
            Set(info, "_traitAreaObject", traits);
        }
    }
}

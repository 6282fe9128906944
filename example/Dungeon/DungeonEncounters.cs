// The views a run's encounters use, as DungeonScene holds them on the run's HUD: the player's HP, the combat panel
// (the engaged creature's EntityInfoView with its name, description and stats, and the Engage and Retreat
// buttons), and the damage numbers on the run's services: the board's spawners (a refusal, a card's rejection...),
// the numbers of the damage dealt (over the HP widget for the player's), and the defeat popup over the combat; and
// the camera's shake and particles when damage is dealt; the sequencer that paces the deaths of a card's strikes.
using CameraShake;
using Combat;
using DamageNumbersPro;
using Events;
using Managers;
using Stats;
using UI;
using UnityEngine;
using Visual.DamageNumbers;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class DungeonEncounters
    {
        public static void Build(GameObject services, Transform hud, GameObject camera)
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
            // The deaths a card's strikes cause come one after another (the game settings' chain death delay).
            services.AddComponent<ChainDeathSequencer>();

            var number = Assets.Load<DamageNumber>("Assets/Game/DamageNumber.json");
            var spawners = services.AddComponent<DamageNumberSpawnerBoard>();
            foreach (var field in new[] { "_healing_3D", "_damage_3D", "_actionPoints_3D", "_cardRejection_3D", "_encounterRefusal_3D" })
            {
                Set(spawners, field, number);
            }
            services.AddComponent<DamageNumberSpawner>().SetDamageNumberPrefab(number);
            var numbers = services.AddComponent<DamageNumbersController>();
            numbers._damageNumberPrefab_3D = number;
            numbers._damageNumberPrefab_UI = number;
            Set(numbers, "_playerHpWidget", hp.transform);

            var effects = Node("Effects", hud.parent, typeof(ParticleSystem), typeof(GameEventActionShake), typeof(GameEventActionParticles), typeof(OnGameEventAction));
            Set(Get<GameEventActionShake>(effects), "_cameraShaker", camera.AddComponent<CameraShaker>());
            Set(Get<GameEventActionShake>(effects), "_shakeParams", new PerlinShake.Params());
            Set(Get<GameEventActionParticles>(effects), "_particleSystem", Get<ParticleSystem>(effects));
            Set(Get<OnGameEventAction>(effects), "_gameEvent", GameEventType.DamageDealt);
            // The dungeon wakes as a run starts, before the game is initialized.
            Set(Get<OnGameEventAction>(effects), "_disableIfSpawnedDuringInitialization", false);
            Set(Get<OnGameEventAction>(effects), "_actions", new GameEventAction[] { Get<GameEventActionShake>(effects), Get<GameEventActionParticles>(effects) });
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

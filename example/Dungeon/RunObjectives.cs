// DungeonScene's success conditions, added to the dungeons DungeonBoard builds (GameSetupData's success-condition list):
// run-long objectives which, once every one has been achieved, make the run a victory however it ends. The Crypt asks
// for its first floor cleared, a goblin slain and a chest opened; the Abyss for a depth of 3 and the shaft filled (two
// tiles laid beyond those its last shift left). They stand authored off, as the run enables its own, and take the HUD's
// top rows in their own row prefab; the encounters the Crypt's count are marked on the board until met. Each Crypt floor
// asks, beside its vault reached, for seven tiles laid and the vault's treasure opened: the treasure stays sealed
// (TriggerRequirementObjectivesAchieved) until the floor's other objectives are met, and opening it clears the floor.
using System.Collections.Generic;
using Game;
using Game.Objective;
using GameEntities;
using Managers;
using UnityEngine;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class RunObjectives
    {
        public static void Build(Transform board)
        {
            var crypt = board.Find("Crypt");
            Condition<GameObjectiveCompleteDungeonLevel>(crypt, "ClearFloor", "ui_objective_crypt_floor");
            Encounters<GameObjectiveTerminateEncounters>(crypt, "SlayGoblin", "ui_objective_slay", "Goblin");
            Encounters<GameObjectiveInteractEncounters>(crypt, "OpenChest", "ui_objective_open", "Chest");
            var floor = crypt.GetComponent<GameSetupData>().GameObjectiveList;
            Set(Condition<GameObjectiveOccupiedTiles>(crypt, "LayTiles", "ui_objective_abyss_fill", floor), "_numberOfTilesToOccupy", 7);
            var treasure = Condition<GameObjectiveInteractEncounters>(crypt, "OpenTreasure", "ui_objective_open", floor);
            Set(treasure, "_encounterGameEntityReference", Assets.Load<GameObject>("Assets/Encounters/Entities/VaultTreasure.json").GetComponent<GameEntity>());
            Set(treasure, "_encountersToBeTerminated", 1);

            var abyss = board.Find("Abyss");
            Set(Condition<GameObjectiveReachDepth>(abyss, "Depth", "ui_objective_abyss_depth"), "_depth", 3);
            Set(Condition<GameObjectiveOccupiedTiles>(abyss, "Fill", "ui_objective_abyss_fill"), "_numberOfTilesToOccupy", 4);

            var widgets = board.GetComponentInChildren<GameObjectiveWidgetManager>(true);
            widgets._successConditionWidgetPrefab = Assets.Load<GameObject>("Assets/UI/SuccessConditionWidget.json");
        }

        // A success condition, or an objective of the list given (a floor's).
        static T Condition<T>(Transform dungeon, string name, string label, List<GameObjective> list = null) where T : GameObjective
        {
            var condition = Get<T>(Node(name, dungeon, typeof(T)));
            Set(condition, "_descriptionLabel", label);
            condition.enabled = false;
            (list ?? dungeon.GetComponent<GameSetupData>().SuccessConditionList).Add(condition);
            return condition;
        }

        // One encounter of that entity (Assets/Encounters/Entities/), each marked on the board until it is done.
        static void Encounters<T>(Transform dungeon, string name, string label, string entity) where T : GameObjectiveEncounterBase
        {
            var condition = Condition<T>(dungeon, name, label);
            Set(condition, "_encounterGameEntityReference", Assets.Load<GameObject>($"Assets/Encounters/Entities/{entity}.json").GetComponent<GameEntity>());
            Set(condition, "_encountersToBeTerminated", 1);
            Set(condition, "_objectiveEffectPrefab", Assets.Load<GameObject>("Assets/Encounters/ObjectiveMark.json"));
        }
    }
}

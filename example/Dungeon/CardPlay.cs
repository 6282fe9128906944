// The parts of DungeonScene's run that play the hand's spell cards: the play area over the table (a combat spell
// dropped there goes to the engaged creature, a player spell to the player, a tile card to the nearest free cell; a card that cannot goes back to the hand,
// and a press pans the board), the table of the reasons a refused card shows (as the board's damage numbers, built
// with the encounters' views), the door manager that checks where a door may stand, the camera rig the tile
// interactions zoom, and the tile-interaction panel (its Cancel ends the interaction).
using Enums;
using Interaction;
using Interaction.Actions;
using Interaction.Feedback;
using Managers;
using UI;
using Unity.Cinemachine;
using UnityEngine;
using static Example.SceneBuilder;
using Action = Interaction.Actions.Action;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class CardPlay
    {
        const GamePhaseEnum EveryPhase = GamePhaseEnum.SYSTEM | GamePhaseEnum.DUNGEON_CARD_TURN | GamePhaseEnum.DUNGEON_TILE_PLACEMENT
            | GamePhaseEnum.COMBAT_TURN | GamePhaseEnum.BLOCKED_EXPLORATION | GamePhaseEnum.DUNGEON_TILE_INTERACTION;

        public static void Build(GameObject game, GameObject services, Transform dungeon, Transform hud)
        {
            var area = Node("PlayArea", dungeon, typeof(BoxCollider), typeof(InteractionController));
            Get<InteractionController>(area).SetAction(new Action[]
            {
                Play<ActionPlayCombatSpellCard>(area, DraggingStateEnum.YES, GamePhaseEnum.COMBAT_TURN),
                Play<ActionPlayPlayerSpellCard>(area, DraggingStateEnum.YES, GamePhaseEnum.DUNGEON_CARD_TURN),
                Autoplace(area),
                Play<ActionAbortDragging>(area, DraggingStateEnum.YES, EveryPhase),
                Play<ActionDragDungeon>(area, DraggingStateEnum.NO, GamePhaseEnum.DUNGEON_CARD_TURN),
            });

            Set(game.GetComponentInChildren<GlobalManager>(true), "_cardPlayRejectionFeedbackTable",
                Assets.Load<CardPlayRejectionFeedbackTable>("Assets/Game/CardPlayRejectionFeedback.json"));

            var rig = Node("CameraRig", dungeon, typeof(CinemachineThirdPersonFollow));
            services.AddComponent<EncounterDoorManager>();
            var camera = services.AddComponent<CameraManager>();
            Set(camera, "_cinemachineThirdPersonFollow", Get<CinemachineThirdPersonFollow>(rig));
            Set(camera, "_cameraTargetTransform", Node("Target", rig.transform).transform);
            Set(camera, "_dungeonOverviewTransform", Node("Overview", rig.transform).transform);
            Set(camera, "_objectsToHideDuringZoom", new System.Collections.Generic.List<GameObject>());

            var panel = Node("TileInteractionPanel", hud, typeof(TileInteractionPanelController));
            Localized(Text("Text", panel.transform), "ui_tile_interaction_choose");
            Button("Cancel", panel.transform, "ui_cancel").onClick.AddListener(Get<TileInteractionPanelController>(panel).AbortInteraction);
            panel.SetActive(false);
            Set(Get<DungeonTileInteractionManager>(services), "_tileInteractionPanelController", Get<TileInteractionPanelController>(panel));
        }

        // A tile card dropped there goes to the free cell nearest to where it fell, and the drop ends there.
        static Action Autoplace(GameObject area)
        {
            var autoplace = Play<ActionSpawnDungeonTileAutoplace>(area, DraggingStateEnum.YES, GamePhaseEnum.DUNGEON_CARD_TURN);
            Set(autoplace, "_blocksSubsequentActions", true);
            return autoplace;
        }

        static T Play<T>(GameObject area, DraggingStateEnum dragging, GamePhaseEnum phases) where T : Action
        {
            var action = area.AddComponent<T>();
            Set(action, "_allowedDraggingState", dragging);
            Set(action, "_allowedGamePhase", phases);
            return action;
        }
    }
}

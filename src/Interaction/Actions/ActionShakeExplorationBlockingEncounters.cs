/*
 * Gives visual feedback on a blocked exploration by pulsing each encounter that blocked the
 * board's last exploration attempt. ShakeBlockingEncounters is static so other code, such as the
 * encounter refusal explanation, can trigger the same feedback.
 */
using Dungeon;
using Encounters;
using Game;
using Helpers;
using Managers;
using Visual.ActionVisualControllers;

namespace Interaction.Actions
{
    /// <summary>
    /// Shakes the encounters that blocked the last exploration attempt.
    /// </summary>
    public class ActionShakeExplorationBlockingEncounters : Action
    {
        public override void ActivateAction(GameContext gameState, Enums.InteractionEventEnum interactionEventEnum)
        {
            ShakeBlockingEncounters(gameState);
        }

        public static void ShakeBlockingEncounters(GameContext gameState)
        {
            ExplorationObserver observer = Managers.GlobalManager.DungeonBoardController.LastExplorationData;
            if (observer == null) return;

            // Encounters without a game entity or without a ShakePulseVisualController are
            // skipped. Nothing happens when there is no last exploration data.
            foreach (EncounterController encounterController in DungeonExplorationHelper.GetExplorationBlockingEncounterControllerList(observer))
            {
                if (encounterController == null || encounterController.EncounterGameEntity == null) continue;
                if (encounterController.EncounterGameEntity.TryGetComponent(out ShakePulseVisualController shakePulseVisualController))
                {
                    shakePulseVisualController.Activate(gameState);
                }
            }
        }
    }
}

/*
 * Keeps one static action to run for clicks on empty space. Setting a new one while another is
 * held logs a warning but still replaces it, and ResetAction empties the slot.
 */
using Enums;
using Game;
using Interaction.Actions;
using UnityEngine;

namespace Interaction
{
    public class EmptyClickActionController
    {
        private static Action _action;
        public static void SetEmptyClickAction(Action action)
        {
            if (_action != null)
            {
                Debug.LogWarning($"EmptyClickActionController : Setting new action [{action}] while already presmnet this [{_action}]");
            }
            
            _action = action;
        }

        public static void ResetAction()
        {
            _action = null;
        }
        
        public static void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            // Passing NONE makes IsAllowed check against the current game phase.
            if (_action == null || !_action.IsAllowed(gameState, GamePhaseEnum.NONE))
            {
                return;
            }
            
            _action.ActivateAction(gameState, interactionEventEnum);
        }
    }
}

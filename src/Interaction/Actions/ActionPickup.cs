/*
 * Makes this object the dragged object on any interaction event once IsAllowed passes, so the drag
 * controller takes over its movement.
 */
using Enums;
using Game;
using Managers;
using UI;
using Visual.DragMovementController;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionPickup : Action
    {
        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!IsAllowed(gameState))
            {
                return;
            }
            
            GlobalManager.DragController.SetDraggingObject(gameObject);
        }
    }
}

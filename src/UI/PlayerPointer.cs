/*
 * Works out each frame which interaction actions the pointer offers, and routes click and
 * alt-click input to them. Update gathers controllers hit by a ray through the pointer, adds those
 * listed by UiActionController, and sorts them. UpdateAvailableActions then takes the actions of
 * the first controller that yields any, and falls back to a none action otherwise. When the list
 * changes, feedback is turned off for actions that left and on for those that entered, in both
 * cases stopping at the first blocking action. The same list and blocking rule drive the click
 * handlers, and a refusal recorded for the frame is explained when a plain click is released.
 */
using System.Collections.Generic;
using Enums;
using Events;
using Game;
using Interaction;
using Interaction.Actions;
using Managers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI
{
    public class PlayerPointer : MonoBehaviour
    {
        /// <summary>
        /// The fallback used whenever no controller offers an action, so the list is never empty.
        /// Start seeds the list with it.
        /// </summary>
        [SerializeField] private Action _actionNone;

        // The refusal explanation waiting on the current pointer-down - reported
        // at its release, and only if the press never turned into a pan drag.
        private Action _phaseRefusedAction;
        /// <summary>
        /// Copied from _phaseRefusedAction on press. ExplainPhaseRefusedClick compares it with the
        /// value at release and then clears it.
        /// </summary>
        private Action _pressedPhaseRefusedAction;

        /// <summary>
        /// Last frame's actions, in order. The input handlers walk this list, and
        /// UpdateAvailableActions compares against it to decide whose feedback to switch.
        /// </summary>
        private readonly List<Action> _availableActionList = new();

        private void Start()
        {
            _availableActionList.Add(_actionNone);
        }

        private void Update()
        {
            // seenControllers keeps a controller from being listed twice when several hits, or the
            // UI list, name it.
            List<InteractionController> traversedControllerList = new List<InteractionController>();
            HashSet<InteractionController> seenControllers = new HashSet<InteractionController>();

            if (!InteractionIsAllowed())
            {
                GlobalManager.DebugOverlayController.UpdateDebugInfo("Interaction", "Denied");
                // Called with the empty list, so earlier actions lose their feedback and the none
                // action takes over while interaction is denied.
                UpdateAvailableActions(traversedControllerList);
                return;
            }

            Ray ray = GameInput.GetPointerRay();
            // RaycastAll gives hits in no set order; the sort below decides it.
            RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction);
            for (int i = 0; i < hits.Length; i++)
            {
                InteractionController[] interactionControllers = hits[i].transform.GetComponents<InteractionController>();

                if (interactionControllers.Length == 0)
                    continue;

                // Skips the dragged object, and below it any controller whose proxy target is
                // being dragged, so a drag does not offer actions on itself.
                if (GlobalManager.GameContext.IsDraggingThisEntity(hits[i].transform.gameObject))
                    continue;

                for (int j = 0; j < interactionControllers.Length; j++)
                {
                    InteractionController interactionController = interactionControllers[j];
                    InteractionController proxyTarget = interactionController.ProxyTarget;

                    if (proxyTarget != null && GlobalManager.GameContext.IsDraggingThisEntity(proxyTarget.gameObject))
                        continue;

                    if (seenControllers.Add(interactionController))
                        traversedControllerList.Add(interactionController);
                }
            }

            // UI-side controllers are appended after the raycast ones, and any already hit are not
            // added again.
            foreach (InteractionController interactionController in UiActionController.AvailableInteractionControllerList)
            {
                if (seenControllers.Add(interactionController))
                {
                    traversedControllerList.Add(interactionController);
                }
            }

            // Higher Priority comes first, and ties go to the controller higher in world Y. For
            // example, two priority-5 controllers at y 2 and y 0 put the y 2 one first.
            traversedControllerList.Sort((a, b) =>
            {
                if (b.Priority.CompareTo(a.Priority) == 0)
                {
                    return b.transform.position.y.CompareTo(a.transform.position.y);
                }
                else
                {
                    return b.Priority.CompareTo(a.Priority);
                }
            });

            GlobalManager.DebugOverlayController.UpdateDebugInfo("Interaction", "Allowed");

            UpdateAvailableActions(traversedControllerList);
        }

        private void UpdateAvailableActions(List<InteractionController> traversedControllerList)
        {
            GlobalManager.DebugOverlayController.UpdateDebugInfo("Interactables", traversedControllerList.Count.ToString());
            if (traversedControllerList.Count > 0)
            {
                GlobalManager.DebugOverlayController.UpdateDebugInfo("FirstInteract", $"{traversedControllerList[0].name} P[{traversedControllerList[0].Priority}]");
            }
            else
            {
                GlobalManager.DebugOverlayController.UpdateDebugInfo("FirstInteract", "");
            }

            List<Action> availableActionList = new List<Action>();
            HashSet<Action> seenActions = new HashSet<Action>();
            Action phaseRefusedAction = null;
            //find available action
            foreach (var interactionController in traversedControllerList)
            {
                // A refusing controller supplies its phase-refusal action, but only the first one
                // found is kept. The loop then moves on to the next controller.
                if (!interactionController.TryGetAvailableActions(GlobalManager.GameContext, out List<Action> actionList))
                {
                    if (phaseRefusedAction == null)
                        interactionController.TryGetPhaseRefusedAction(GlobalManager.GameContext, out phaseRefusedAction);
                    continue;
                }
                foreach (Action action in actionList)
                {
                    if (action != null && seenActions.Add(action))
                        availableActionList.Add(action);
                }
                // Stops at the first controller that added at least one new non-null action, so
                // lower-ranked controllers add nothing.
                if (availableActionList.Count > 0)
                    break;
            }

            // Rewritten every frame, so it reflects what is under the pointer now.
            _phaseRefusedAction = phaseRefusedAction;

            if (availableActionList.Count == 0)
            {
                availableActionList.Add(_actionNone);
            }

            string availableActions = string.Join(", ", availableActionList.ConvertAll(action => action.GetType().Name));
            GlobalManager.DebugOverlayController.UpdateDebugInfo("UiAction",availableActions);

            // Runs before the unchanged-list return, so the rejection stays current even when the
            // actions do not change.
            CaptureCardPlayRejection(traversedControllerList, availableActionList);

            if (HaveSameActionSequence(_availableActionList, availableActionList))
            {
                return;
            }

            // Only actions up to and including the first blocking one count for feedback, which
            // matches how input is dispatched.
            var previousActionSet = GetFeedbackActionSet(_availableActionList);
            var currentActionSet = GetFeedbackActionSet(availableActionList);

            // For example, going from [A, B(blocks), C] to [B(blocks)]: A loses feedback, B keeps
            // it, and C never had it.
            foreach (var previousAction in _availableActionList)
            {
                if (!currentActionSet.Contains(previousAction))
                    previousAction.DeactivatePlayerFeedback(GlobalManager.GameContext);

                if (previousAction.BlocksSubsequentActions)
                    break;
            }

            foreach (var currentAction in availableActionList)
            {
                if (!previousActionSet.Contains(currentAction))
                    currentAction.ActivatePlayerFeedback(GlobalManager.GameContext);

                if (currentAction.BlocksSubsequentActions)
                    break;
            }

            _availableActionList.Clear();
            _availableActionList.AddRange(availableActionList);

            // The highlight depends on any action in the whole list, including those after a
            // blocker.
            bool isHighlight = _availableActionList.Exists(action => action.HighlightDraggable);
            GlobalManager.DragController.HighlightDraggingObject(isHighlight);
        }

        private void CaptureCardPlayRejection(List<InteractionController> traversedControllerList, List<Action> currentAvailableActionList)
        {
            GameContext gameContext = GlobalManager.GameContext;
            // Cleared first, so a rejection only lasts while this frame's conditions still hold.
            gameContext.ClearCardPlayRejection();

            if (!gameContext.IsDraggingOngoing())
                return;

            // A drop that would play the card leaves no rejection to show.
            if (currentAvailableActionList.Exists(action => action.IsCardPlayAction))
                return;

            foreach (var interactionController in traversedControllerList)
            {
                // The first controller in sort order that gives a reason wins.
                if (interactionController.TryGetCardPlayRejection(gameContext, out var reason))
                {
                    gameContext.SetCardPlayRejection(gameContext.DraggingEntityObject, gameContext.DraggingEntityType, reason);
                    return;
                }
            }
        }

        private static HashSet<Action> GetFeedbackActionSet(List<Action> actionList)
        {
            var set = new HashSet<Action>();
            foreach (var action in actionList)
            {
                set.Add(action);
                if (action.BlocksSubsequentActions)
                    break;
            }
            return set;
        }

        /// <summary>
        /// Compares by reference and position, so the same actions in another order count as a
        /// change.
        /// </summary>
        private static bool HaveSameActionSequence(List<Action> previousActionList, List<Action> currentActionList)
        {
            if (previousActionList.Count != currentActionList.Count)
            {
                return false;
            }

            for (int i = 0; i < previousActionList.Count; i++)
            {
                if (previousActionList[i] != currentActionList[i])
                {
                    return false;
                }
            }

            return true;
        }

        private bool InteractionIsAllowed()
        {
            return GlobalManager.GameEventManager.InteractionIsAllowed() && GlobalManager.GameContext.InteractionIsAllowed();
        }

        /// <summary>
        /// Triggered by player input
        /// </summary>
        /// <param name="context"></param>
        public void OnClickEvent(InputAction.CallbackContext context)
        {
            InteractionEventEnum interactionEvent = context.ReadValueAsButton() ? InteractionEventEnum.DOWN : InteractionEventEnum.RELEASE;
            if (interactionEvent == InteractionEventEnum.DOWN)
                _pressedPhaseRefusedAction = _phaseRefusedAction;
            // Actions receive the event in list order until one blocks the rest.
            foreach (Action action in _availableActionList)
            {
                action.ActivateAction(GlobalManager.GameContext, interactionEvent);
                if (action.BlocksSubsequentActions)
                    break;
            }
            // The refusal is explained only after the release has gone to the actions.
            if (interactionEvent == InteractionEventEnum.RELEASE)
                ExplainPhaseRefusedClick();
        }

        // Phase-refused reporting is explicit click intent only. The refusing action is reported when
        // the press is released, and only if the same action was refused at the press and no pan
        // gesture is in progress.
        private void ExplainPhaseRefusedClick()
        {
            Action refusedWhenPressed = _pressedPhaseRefusedAction;
            _pressedPhaseRefusedAction = null;
            // The same refusal must still be under the pointer at release. Moving off it, or onto
            // a different refusal, drops the explanation.
            if (refusedWhenPressed == null || refusedWhenPressed != _phaseRefusedAction)
                return;

            // A press that turned into a board pan is not treated as a click.
            if (GlobalManager.DungeonBoardMovement.PanGestureInProgress)
                return;

            refusedWhenPressed.ExplainPhaseRefusal(GlobalManager.GameContext);
        }

        /// <summary>
        /// Triggered by player input
        /// </summary>
        /// <param name="context"></param>
        public void OnAltClickEvent(InputAction.CallbackContext context)
        {
            InteractionEventEnum interactionEvent = context.ReadValueAsButton() ? InteractionEventEnum.DOWN_ALT : InteractionEventEnum.RELEASE_ALT;
            // Alt input only dispatches to the actions and has no refusal reporting.
            foreach (Action action in _availableActionList)
            {
                action.ActivateAction(GlobalManager.GameContext, interactionEvent);
                if (action.BlocksSubsequentActions)
                    return;
            }
        }
    }
}

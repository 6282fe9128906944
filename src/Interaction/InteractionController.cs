using System.Collections.Generic;
using Enums;
using Game;
using Interaction.Actions;
using UnityEngine;

namespace Interaction
{
    /// <summary>
    /// One interactable surface. A proxy instance forwards its priority, category and
    /// actions to its ProxyTarget.
    /// </summary>
    public class InteractionController : MonoBehaviour
    {
        [SerializeField]
        private int _priority;

        [SerializeField]
        private Action[] _actionArray;
        
        /// <summary>
        /// Which interaction category this surface belongs to, for
        /// <see cref="InteractionLayer"/> suppression. NONE — the default — means it is
        /// never suppressed, so existing controllers are unaffected until a category is
        /// assigned.
        /// </summary>
        [Tooltip("Which interaction category this surface belongs to, for InteractionLayer suppression. NONE - the default - means it is never suppressed, so existing controllers are unaffected until a category is assigned.")]
        [SerializeField]
        private InteractionCategoryEnum _category;

        /// <summary>
        /// Non-null only when this instance forwards to another controller.
        /// </summary>
        private InteractionController _proxyTarget;

        /// <summary>
        /// True when a proxy target has been assigned through SetProxyTarget.
        /// </summary>
        private bool _isProxy;

        /// <summary>
        /// A proxy reports its target's priority. If the target is gone, the proxy falls back to
        /// its own field.
        /// </summary>
        public int Priority
        {
            get
            {
                if (_isProxy && _proxyTarget != null)
                {
                    return _proxyTarget.Priority;
                }
                
                return _priority;
            }
        }

        public InteractionCategoryEnum Category
        {
            get
            {
                if (_isProxy && _proxyTarget != null)
                {
                    return _proxyTarget.Category;
                }
                
                return _category;
            }
        }

        public InteractionController ProxyTarget => _proxyTarget;

        /// <summary>
        /// Assigns this surface's interaction category at runtime.
        /// </summary>
        public void SetCategory(InteractionCategoryEnum category)
        {
            _category = category;
        }
        
        public void SetAction(Action[] actionArray)
        {
            _actionArray = actionArray;
        }

        public void SetAction(Action action)
        {
            _actionArray = new[] {action};
        }

        public void SetPriority(int priority)
        {
            _priority = priority;
        }
        
        /// <summary>
        /// Makes this a proxy forwarding to <paramref name="target"/> ; null clears it.
        /// </summary>
        public void SetProxyTarget(InteractionController target)
        {
            _proxyTarget = target;
            _isProxy = target != null;
        }
        
        public bool TryGetAvailableActions(GameContext gameState, out List<Action> availableActionList)
        {
            availableActionList = GetAvailableActions(gameState);
            return availableActionList.Count > 0;
        }

        /// <summary>
        /// A proxy skips its own category and actions entirely. Only its enabled flag and its
        /// target decide the result.
        /// </summary>
        public List<Action> GetAvailableActions(GameContext gameState)
        {
            if (_isProxy)
            {
                if (!enabled || _proxyTarget == null)
                {
                    return new List<Action>();
                }
                
                return _proxyTarget.GetAvailableActions(gameState);
            }
            
            List<Action> availableActionList = new List<Action>();

            if (!enabled)
            {
                return availableActionList;
            }

            // Suppression is checked by the controller's own category, not by the proxy's.
            if (InteractionLayer.IsSuppressed(_category))
            {
                return availableActionList;
            }
            
            if (_actionArray == null)
            {
                return availableActionList;
            }
            
            foreach (Action action in _actionArray)
            {
                if (action == null)
                {
                    continue;
                }
                
                if (!action.enabled)
                {
                    continue;
                }
                
                // Inside IsAllowed, the action's own category can still suppress it even when the
                // controller's category is not suppressed.
                if (!action.IsAllowed(gameState, GamePhaseEnum.NONE))
                {
                    continue;
                }
                
                availableActionList.Add(action);
            }

            return availableActionList;
        }

        /// <summary>
        /// Returns the reasons of the first enabled card-play action that was refused for a reason
        /// worth showing. A refusal carrying NOT_FEEDBACK_WORTHY is skipped, even when other
        /// reasons come with it.
        /// </summary>
        public bool TryGetCardPlayRejection(GameContext gameState, out CardPlayRejectionReasonEnum reasons)
        {
            reasons = CardPlayRejectionReasonEnum.NONE;
            
            if (_isProxy)
            {
                return enabled && _proxyTarget != null && _proxyTarget.TryGetCardPlayRejection(gameState, out reasons);
            }
            
            if (!enabled || _actionArray == null)
            {
                return false;
            }

            if (InteractionLayer.IsSuppressed(_category))
            {
                return false;
            }
            
            foreach (Action action in _actionArray)
            {
                if (action == null || !action.enabled)
                {
                    continue;
                }
                
                if (!action.IsCardPlayAction)
                {
                    continue;
                }
                
                CardPlayRejectionReasonEnum rejectionReasons = action.GetRejectionReasons(gameState, GamePhaseEnum.NONE);
                if (rejectionReasons == CardPlayRejectionReasonEnum.NONE || (rejectionReasons & CardPlayRejectionReasonEnum.NOT_FEEDBACK_WORTHY) != 0)
                {
                    continue;
                }
                
                reasons = rejectionReasons;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// True when an enabled action on this surface explains a refusal for the current
        /// game phase and the phase is the only reason left that stands in its way.
        /// </summary>
        public bool TryGetPhaseRefusedAction(GameContext gameState, out Action refusedAction)
        {
            refusedAction = null;

            if (_isProxy)
            {
                return enabled && _proxyTarget != null && _proxyTarget.TryGetPhaseRefusedAction(gameState, out refusedAction);
            }

            if (!enabled || _actionArray == null)
            {
                return false;
            }

            if (InteractionLayer.IsSuppressed(_category))
            {
                return false;
            }

            foreach (Action action in _actionArray)
            {
                if (action == null || !action.enabled)
                {
                    continue;
                }

                // The action's own category must survive too : on a shared controller some
                // actions are suppressed but the controller's category is not, and the
                // unsuppressed one would still produce a message.
                if (!action.ExplainsPhaseRefusal(gameState.GamePhaseEnum) || InteractionLayer.IsSuppressed(action.Category))
                {
                    continue;
                }

                // Dragging state is ignored. Example: WRONG_GAME_PHASE combined with
                // WRONG_DRAGGING_STATE still matches, but WRONG_GAME_PHASE combined with
                // CUSTOM_LOGIC_DENIED does not.
                if ((action.GetRejectionReasons(gameState) & ~CardPlayRejectionReasonEnum.WRONG_DRAGGING_STATE) == CardPlayRejectionReasonEnum.WRONG_GAME_PHASE)
                {
                    refusedAction = action;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first available action wins, in _actionArray order.
        /// </summary>
        public bool TryGetAvailableAction(GameContext gameState, out Action availableAction)
        {
            List<Action> actionList = GetAvailableActions(gameState);
            availableAction = actionList.Count > 0 ? actionList[0] : null;
            return availableAction != null;
        }
        
        public Action GetAvailableAction(GameContext gameState)
        {
            List<Action> actionList = GetAvailableActions(gameState);
            return actionList.Count > 0 ? actionList[0] : null;
        }
    }
}

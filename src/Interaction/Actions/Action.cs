using Enums;
using Game;
using Managers;
using Unity.VisualScripting;
using Visual.ActionVisualControllers;
using UnityEngine;

namespace Interaction.Actions
{
    /// <summary>
    /// Base class for interactions on a surface. It is allowed only when its category is
    /// unsuppressed, the dragging state and game phase are in the allowed flag sets, the board was
    /// not recently dragged, and its custom check passes.
    /// </summary>
    public abstract class Action : MonoBehaviour
    {
        [SerializeField]
        protected DraggingStateEnum _allowedDraggingState;
        
        [SerializeField]
        protected GamePhaseEnum _allowedGamePhase;

        [SerializeField]
        protected ActionVisualController _actionVisualController;
        
        [SerializeField]
        protected ActionVisualController[] _actionVisualControllerList;
        
        [SerializeField]
        protected bool _highlightDraggable;
        [SerializeField]
        protected bool _blocksSubsequentActions;
        
        public abstract void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum);

        /// <summary>
        /// Action-specific validation beyond the common dragging-state and game-phase checks.
        /// </summary>
        protected virtual bool IsAllowedCustomLogic(GameContext gameState)
        {
            return true;
        }

        /// <summary>
        /// Reasons from action-specific validation, folded into GetRejectionReasons.
        /// Override instead of IsAllowedCustomLogic when the custom check can name what
        /// failed; the default maps a plain false to CUSTOM_LOGIC_DENIED.
        /// </summary>
        protected virtual CardPlayRejectionReasonEnum GetCustomRejectionReasons(GameContext gameState)
        {
            return IsAllowedCustomLogic(gameState) ? CardPlayRejectionReasonEnum.NONE : CardPlayRejectionReasonEnum.CUSTOM_LOGIC_DENIED;
        }

        /// <summary>
        /// Which suppressible interaction family this action belongs to. See
        /// <see cref="InteractionLayer"/>. Left NONE here, so the action is never
        /// suppressed unless a subclass overrides it.
        /// </summary>
        public virtual InteractionCategoryEnum Category => InteractionCategoryEnum.NONE;

        public bool HighlightDraggable => _highlightDraggable; 

        public bool BlocksSubsequentActions => _blocksSubsequentActions;

        public virtual bool IsCardPlayAction => false;

        /// <summary>
        /// True when gamePhase is a phase whose refusal this action can explain to the player,
        /// behind the "cannot be played during <phase>" feedback.
        /// </summary>
        public virtual bool ExplainsPhaseRefusal(GamePhaseEnum gamePhase)
        {
            return false;
        }

        /// <summary>
        /// Chance for the action to inform the player why it turned down a drop.
        /// </summary>
        public virtual void ExplainPhaseRefusal(GameContext gameState)
        {
        }

        public void SetActionVisualController(ActionVisualController controller) => _actionVisualController = controller;

        /// <summary>
        /// Null or destroyed entries are skipped here, as in DeactivatePlayerFeedback.
        /// </summary>
        public void ActivatePlayerFeedback(GameContext gameState)
        {
            if (_actionVisualController != null)
            {
                _actionVisualController.Activate(gameState);
            }
            
            if (_actionVisualControllerList != null)
            {
                foreach (ActionVisualController visualController in _actionVisualControllerList)
                {
                    if (visualController == null || visualController.gameObject.IsDestroyed())
                    {
                        continue;
                    }
                    
                    visualController.Activate(gameState);
                }
            }
        }

        public void DeactivatePlayerFeedback(GameContext gameState)
        {
            if (_actionVisualController != null)
            {
                _actionVisualController.Deactivate(gameState);
            }
            
            if (_actionVisualControllerList != null)
            {
                foreach (ActionVisualController visualController in _actionVisualControllerList)
                {
                    if (visualController == null)
                    {
                        continue;
                    }
                    
                    // A controller whose object has been destroyed can still be listed, so it is
                    // skipped rather than called.
                    if (visualController.gameObject.IsDestroyed())
                    {
                        continue;
                    }
                    
                    visualController.Deactivate(gameState);
                }
            }
        }

        /// <summary>
        /// Unlike GetRejectionReasons, this consults IsAllowedCustomLogic directly, so an override
        /// of GetCustomRejectionReasons alone does not affect it.
        /// </summary>
        public virtual bool IsAllowed(GameContext gameState, GamePhaseEnum gamePhaseEnumOverride = GamePhaseEnum.NONE)
        {
            if (InteractionLayer.IsSuppressed(Category))
            {
                return false;
            }
            
            if (GetBaseRejectionReasons(gameState, gamePhaseEnumOverride) != CardPlayRejectionReasonEnum.NONE)
            {
                return false;
            }
            
            return IsAllowedCustomLogic(gameState);
        }

        /// <summary>
        /// Reasons are OR-ed together, so every failing check is reported, not just the first.
        /// Category suppression is not part of this result.
        /// </summary>
        public CardPlayRejectionReasonEnum GetRejectionReasons(GameContext gameState, GamePhaseEnum gamePhaseEnumOverride = GamePhaseEnum.NONE)
        {
            return GetBaseRejectionReasons(gameState, gamePhaseEnumOverride) | GetCustomRejectionReasons(gameState);
        }

        private CardPlayRejectionReasonEnum GetBaseRejectionReasons(GameContext gameState, GamePhaseEnum gamePhaseEnumOverride)
        {
            CardPlayRejectionReasonEnum reasons = CardPlayRejectionReasonEnum.NONE;

            // Passes when the current state is one of the allowed dragging-state flags.
            if (!_allowedDraggingState.HasFlag(gameState.GetDraggingState()))
            {
                reasons |= CardPlayRejectionReasonEnum.WRONG_DRAGGING_STATE;
            }
            
            // An override other than NONE replaces the live phase, for example to ask whether an
            // action would be allowed in a given phase.
            GamePhaseEnum gamePhase = gamePhaseEnumOverride != GamePhaseEnum.NONE ? gamePhaseEnumOverride : gameState.GamePhaseEnum;
            if (!_allowedGamePhase.HasFlag(gamePhase))
            {
                reasons |= CardPlayRejectionReasonEnum.WRONG_GAME_PHASE;
            }
            
            if (GlobalManager.DungeonBoardMovement.WasRecentlyMouseDragging())
            {
                reasons |= CardPlayRejectionReasonEnum.RECENT_BOARD_DRAG;
            }
            
            return reasons;
        }
    }
}

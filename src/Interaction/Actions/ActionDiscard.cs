/*
 * Discards the dragged card on release for action points, at most once per turn, and drives a
 * separate not-allowed visual while the drop is being checked. Each call to IsAllowedCustomLogic
 * wakes the action and records whether the drop is refused. Update then shows or hides the
 * not-allowed visual from that record, and goes back to sleep after a frame passes with no check.
 * A turn-start event clears the once-per-turn flag.
 */
using System;
using Enums;
using Events;
using Game;
using Helpers;
using Managers;
using Sound;
using UnityEngine;
using Visual.ActionVisualControllers;

namespace Interaction.Actions
{
    public class ActionDiscard : Action
    {
        [SerializeField] 
        protected int _maxManaCost = 2;
        
        [SerializeField] 
        protected ActionVisualController _actionVisualControllerOnNotAllowed;
        
        [SerializeField]
        protected bool _onlyIfMaxAp;

        [SerializeField]
        protected SoundCue _discardCue;

        /// <summary>
        /// Set by each validation and cleared by Update, so a false value at Update means no check
        /// happened since the previous frame.
        /// </summary>
        private bool _lastTickChecked;
        private bool _notAllowedEffectOn;
        private bool _registeredToEvents;

        private bool _alreadyDiscardedThisTurn;
        
        /// <summary>
        /// Starts true, so Update does nothing until the first validation.
        /// </summary>
        private bool _sleeping = true;
        
        private void Start()
        {
            // The flag keeps the turn-start handler from being added twice; OnDestroy removes it,
            // which has no effect if it was never added.
            if (!_registeredToEvents)
            {
                GameEventDispatcher.OnTurnStart += OnTurnStart;
                _registeredToEvents = true;
            }
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnTurnStart -= OnTurnStart;
        }
        
        private void OnTurnStart(TurnStartEvent eventData)
        {
            _alreadyDiscardedThisTurn = false;
        }

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!interactionEventEnum.Equals(InteractionEventEnum.RELEASE))
            {
                return;
            }

            if (_alreadyDiscardedThisTurn)
            {
                return;
            }
            
            // Running the custom check here also refreshes the not-allowed state that Update
            // reads.
            if (!gameState.IsDraggingOngoing() || !IsAllowedCustomLogic(gameState))
            {
                return;
            }
            
            int actualCost = GetActualCost(gameState.DraggingEntityObject);
            // If the points cannot be spent, nothing is discarded and the turn flag stays clear.
            if (!GlobalManager.GameContext.PlayerInstance.SpendActionPoints(actualCost))
            {
                return;
            }

            GlobalManager.PlayerDeckManager.DiscardCard(gameState.DraggingEntityObject);
            
            GlobalManager.AbortActionManager.AbortEntityDragging(true);

            SoundPlayer.Play(_discardCue, this);

            _alreadyDiscardedThisTurn = true;
        }
        
        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            _sleeping = false;
            _lastTickChecked = true;
            int actualCost = GetActualCost(gameState.DraggingEntityObject);

            // Refused when the player cannot pay, has already discarded this turn, is dragging a
            // dungeon tile card, or, with _onlyIfMaxAp set, lacks full action points.
            if (GlobalManager.GameContext.PlayerInstance.GetActionPoints() < actualCost || 
                _alreadyDiscardedThisTurn ||
                gameState.DraggingEntityType.Equals(EntityTypeEnum.DUNGEON_TILE_CARD) ||
                (_onlyIfMaxAp && !GlobalManager.GameContext.PlayerInstance.HasMaxActionPoints()))
            {
                _notAllowedEffectOn = true;
                return false;
            }

            _notAllowedEffectOn = false;
            return true;
        }

        /// <summary>
        /// Shows the not-allowed visual while the action is being checked, and hides it
        /// once the checks stop.
        /// </summary>
        private void Update()
        {
            if (_sleeping)
            {
                return;
            }

            if (!_lastTickChecked)
            {
                _actionVisualControllerOnNotAllowed.Deactivate(GlobalManager.GameContext);
                _sleeping = true;
                return;
            }
            
            if (_notAllowedEffectOn)
            {
                _actionVisualControllerOnNotAllowed.Activate(GlobalManager.GameContext);
            }
            else
            {
                _actionVisualControllerOnNotAllowed.Deactivate(GlobalManager.GameContext);
            }

            _lastTickChecked = false;
        }

        /// <summary>
        /// With a cap of 2, a card costing 3 is charged 2, one costing 1 is charged 1, and an
        /// object with no readable cost is charged the full 2.
        /// </summary>
        protected int GetActualCost(GameObject cardObject)
        {
            int cardCost;
            if (!CardHelper.TryGetCardPointCost(cardObject, out cardCost))
            {
                return _maxManaCost;
            }
            
            return Math.Min(_maxManaCost, cardCost);
        }
    }
}

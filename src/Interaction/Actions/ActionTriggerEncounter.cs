/*
 * Triggers the encounter this action is attached to when the player releases on it and the
 * encounter reports it can be triggered. During a blocked-exploration phase, it also explains a
 * refused interaction. It shows a localized reason over the encounter and shakes the encounters
 * that caused the block.
 */
using Encounters;
using Enums;
using Game;
using Helpers;
using Managers;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionTriggerEncounter : Action
    {
        private const string BLOCKED_EXPLORATION_REFUSAL_LABEL = "ui_reason_blocked_exploration";

        [SerializeField]
        private EncounterController _encounterController;

        public override InteractionCategoryEnum Category { get { return InteractionCategoryEnum.ENCOUNTER; } }

        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            return _encounterController.IsTriggerable();
        }

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            // The event is checked first, so IsTriggerable is asked only on RELEASE.
            if (!interactionEventEnum.Equals(InteractionEventEnum.RELEASE) || !IsAllowedCustomLogic(gameState)) return;

            _encounterController.Trigger();
        }

        public override bool ExplainsPhaseRefusal(GamePhaseEnum gamePhase)
        {
            return gamePhase == GamePhaseEnum.BLOCKED_EXPLORATION;
        }

        public override void ExplainPhaseRefusal(GameContext gameState)
        {
            // Does nothing outside BLOCKED_EXPLORATION, matching ExplainsPhaseRefusal. It also
            // does nothing when there is no encounter entity to anchor the text to.
            if (gameState.GamePhaseEnum != GamePhaseEnum.BLOCKED_EXPLORATION) return;
            if (_encounterController == null || _encounterController.EncounterGameEntity == null) return;

            string reason = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(BLOCKED_EXPLORATION_REFUSAL_LABEL);
            DamageNumberHelper.SpawnDamageNumber(_encounterController.EncounterGameEntity.transform, reason, DamageNumberSpawnerId.ENCOUNTER_REFUSAL_3D);
            Interaction.Actions.ActionShakeExplorationBlockingEncounters.ShakeBlockingEncounters(gameState);
        }
    }
}

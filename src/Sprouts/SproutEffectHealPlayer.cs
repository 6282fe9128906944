/*
 * Heals the player when the sprout fires, by an amount computed from the stage, and shows the
 * number over the sprout. The card preview and the text line use the same amount, so all three
 * stay in step.
 */
using Combat;
using Cards.Upgrades;
using Encounters;
using GameEntities;
using Helpers;
using Managers;
using UnityEngine;

namespace Sprouts
{
    // Heals the player by an amount that grows with the sprout's stage.
    public class SproutEffectHealPlayer : SproutEffect
    {
        public const string HealTextKey = "ui_sprout_effect_heal";
        public const string NoHealTextKey = "ui_sprout_effect_heal_none";

        [SerializeField, CardParameter("heal_per_stage", "ui_card_parameter_heal_per_stage")]
        private int _healPerStage = 1;
        // Stages that pass before any healing starts.
        [SerializeField, CardParameter("dormant_stages", "ui_card_parameter_dormant_stages")]
        private int _dormantStages = 1;

        /// <summary>
        /// Stages up to the dormant count give zero, and each stage after that adds the per-stage
        /// heal. With 1 dormant stage and 2 per stage, stage 1 gives 0 and stage 3 gives (3 - 1) *
        /// 2 = 4.
        /// </summary>
        public int HealAt(int stage)
        {
            return Mathf.Max(0, stage - _dormantStages) * _healPerStage;
        }

        public override void Activate(int stage, EncounterControllerSprout sprout)
        {
            var healAmount = HealAt(stage);
            if (healAmount <= 0)
                return;

            HealingLogic.HealUnit(GlobalManager.GameContext.PlayerInstance, healAmount);

            // Float the heal number over the sprout.
            var sproutEntity = sprout.EncounterGameEntity;
            if (sproutEntity != null)
                DamageNumberHelper.SpawnHealingNumber3D(sproutEntity.transform, healAmount, true);
        }

        /// <summary>
        /// Reports true even when the value is zero, so the preview shows 0 during dormant stages.
        /// </summary>
        public override bool TryGetPreviewValue(int stage, out int value)
        {
            value = HealAt(stage);
            return true;
        }

        public override string Describe(int stage)
        {
            var healAmount = HealAt(stage);
            var localizationManager = GlobalManager.LocalizationManager;
            // Zero-heal stages use their own line instead of a "heal 0".
            return healAmount <= 0
                ? localizationManager.GetLocalizedStringOrDefault(NoHealTextKey)
                : localizationManager.GetLocalizedStringOrDefault(HealTextKey).Replace("{amount}", healAmount.ToString());
        }
    }
}

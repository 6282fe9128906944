/*
 * The cast reaches the base buff application only when the target is alive and its BuffManager
 * reports an active buff from _requiredTargetBuff. When any check fails, the spell does nothing at
 * all, not even the event prefab. An editor validation hook warns when no required buff is
 * assigned.
 */
using Buffs;
using Buffs.BuffBehaviours;
using Cards;
using Encounters;
using UnityEngine;

namespace CombatSpells
{
    /// <summary>
    /// Applies buffs to a combat target, but only when the target already carries a specific buff.
    /// </summary>
    public class CombatSpellApplyBuffIfTargetHasBuff : CombatSpellApplyBuff
    {
        [SerializeField]
        private BuffBehaviour _requiredTargetBuff;

        public override void CastLogic(Card cardController, EncounterControllerCombat encounterControllerCombat)
        {
            // A null or defeated target ends the cast before any effect or buff is produced.
            if (encounterControllerCombat == null || !encounterControllerCombat.IsAlive)
            {
                return;
            }

            BuffManager buffManager = encounterControllerCombat.GetComponent<BuffManager>();
            if (buffManager == null || !buffManager.HasActiveBuffFrom(_requiredTargetBuff))
            {
                return;
            }

            base.CastLogic(cardController, encounterControllerCombat);
        }

        private void OnValidate()
        {
            // Unity calls this in the editor when serialized values change; it only logs a warning
            // and does not stop the object from being used.
            if (_requiredTargetBuff == null)
            {
                Debug.LogWarning(
                    $"CombatSpellApplyBuffIfTargetHasBuff on '{name}' names no required buff, so it never applies its own.",
                    this);
            }
        }
    }
}

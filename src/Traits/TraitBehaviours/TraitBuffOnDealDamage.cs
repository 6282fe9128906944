/*
 * Reacts only to hits on the player, then adds the authored buff with its setup data to the
 * player's BuffManager, passing CardId.NONE as the card argument. Hits on non-players are ignored
 * silently. A missing buff or a missing BuffManager logs a warning and applies nothing.
 */
using Buffs;
using Buffs.BuffBehaviours;
using Combat;
using Managers;
using Player;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    /// <summary>
    /// When its holder deals damage to the player, applies a buff to the player.
    /// </summary>
    public class TraitBuffOnDealDamage : TraitBehaviour
    {
        [SerializeField] private BuffBehaviour _buffToApply;

        [SerializeField]
        private BuffSetupData _buffSetupData;

        public override void OnDamageInflicted(Damage damage, ICombatUnit target)
        {
            if (target == null || !target.IsPlayer()) return;

            if (_buffToApply == null)
            {
                Debug.LogWarning($"[{nameof(TraitBuffOnDealDamage)}] '{name}' has no buff authored: nothing to apply.");
                return;
            }

            PlayerInstance player = GlobalManager.GameContext.PlayerInstance;
            if (player == null) return;

            if (!player.TryGetComponent(out BuffManager buffManager))
            {
                Debug.LogWarning($"[{nameof(TraitBuffOnDealDamage)}] The player has no BuffManager: '{name}' applied nothing.");
                return;
            }

            // Runs once per qualifying hit, so several hits call AddBuff several times.
            buffManager.AddBuff(_buffToApply, _buffSetupData, Enums.CardId.NONE);
        }
    }
}

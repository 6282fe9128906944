/*
 * Connects a combat encounter to the buff system. Defeat is signalled only when this adapter's own
 * encounter ends with a DEFEATED outcome, and that makes BuffManager clear the subject's buffs.
 * Buff changes are drawn on the bubble bar. Damage goes through the combat controller and healing
 * through HealingLogic, both aimed at the encounter's creature. The adapter can also save the
 * encounter's exploration and passage blocking, open both, and later put the saved values back.
 */
using Buffs.BuffBehaviours;
using Combat;
using Encounters;
using Enums;
using Events;
using Managers;
using System;
using System.Collections.Generic;
using UI.Buffs;
using UnityEngine;
using Visual.BuffBubbles;

namespace Buffs
{
    /// <summary>
    /// Buff target adapter for combat encounters.
    /// </summary>
    public class EncounterCombatBuffTargetAdapter : MonoBehaviour, IBuffTarget
    {
        /// <summary>
        /// Taken from the same GameObject in Awake; later members use it without a null check.
        /// </summary>
        EncounterControllerCombat _encounterControllerCombat;

        bool _blocksExploration = false;
        bool _blocksPassage = false;

        public event Action OnDefeated;

        void Awake()
        {
            _encounterControllerCombat = GetComponent<EncounterControllerCombat>();
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
        }

        public GameObject GetGameObject()
        {
            // BuffManager compares this object with damage event targets to decide whether its
            // buffs react.
            return _encounterControllerCombat.EncounterGameEntity.gameObject;
        }

        void OnEncounterEnd(EncounterEndEvent eventData)
        {
            if (eventData.EncounterController != _encounterControllerCombat)
            {
                return;
            }

            // HasFlag also matches outcomes that combine DEFEATED with other flags.
            if (eventData.EncounterOutcome.HasFlag(EncounterOutcome.DEFEATED))
            {
                OnDefeated?.Invoke();
            }
        }

        public void InvokeOnBuffUpdated(List<BuffBehaviour> buffList)
        {
            BuffBubbleBar.Present(transform, buffList);
        }

        public void SetBlockExploration(bool blocked)
        {
            // Saves the current blocking state before opening both exploration and passage;
            // ResetBlockExploration puts the saved values back.
            _blocksExploration = _encounterControllerCombat.BlocksExploration();
            _blocksPassage = _encounterControllerCombat.BlocksExternalConnections();

            _encounterControllerCombat.SetBlocksExploration(false);
            _encounterControllerCombat.SetBlocksPassage(false);
        }

        public bool StashedBlocksExploration => _blocksExploration;
        public bool StashedBlocksPassage => _blocksPassage;

        /// <summary>
        /// Restores the blocking flags captured at add time. The encounter can transition
        /// between add and shutdown (FIGHT → THREAT), so applying the live encounter state
        /// on Shutdown would prematurely open the room while an enemy is still alive.
        /// </summary>
        public void RestoreStashedBlocking(bool blocksExploration, bool blocksPassage)
        {
            // Only replaces the saved values; the encounter does not change until
            // ResetBlockExploration runs.
            _blocksExploration = blocksExploration;
            _blocksPassage = blocksPassage;
        }

        public void ResetBlockExploration()
        {
            _encounterControllerCombat.SetBlocksExploration(_blocksExploration);
            _encounterControllerCombat.SetBlocksPassage(_blocksPassage);
        }

        public void Heal(int amount)
        {
            HealingLogic.HealUnit(_encounterControllerCombat.GameEntityCreature, amount);
        }

        public void Damage(DamageTypeEnum type, int amount)
        {
            // Tagged as buff-sourced and sent through the combat controller, so it takes the same
            // damage path as other combat hits.
            Damage damage = new Damage(type, amount, DamageEventSourceEnum.BUFF);
            GlobalManager.CombatController.InflictDamage(_encounterControllerCombat, damage);
        }

        public int GetHealthValue()
        {
            return _encounterControllerCombat.GameEntityCreature.UnitHP;
        }

        public int GetAttackValue()
        {
            return _encounterControllerCombat.GameEntityCreature.UnitAttack;
        }

        public void ModifyAttackValue(int newAttack)
        {
        }
    }
}

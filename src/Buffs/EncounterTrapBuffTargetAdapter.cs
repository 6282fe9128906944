/*
 * Connects a trap encounter to the buff system. It reports its entity's GameObject for damage
 * matching, signals defeat whenever its own encounter ends, and draws buffs on the bubble bar.
 * Health and attack read as zero, and healing, damage and blocking calls have no effect on the
 * trap.
 */
using Buffs.BuffBehaviours;
using Encounters;
using Enums;
using Events;
using System;
using System.Collections.Generic;
using UI.Buffs;
using UnityEngine;
using Visual.BuffBubbles;

namespace Buffs
{
    /// <summary>
    /// Buff target adapter for trap encounters.
    /// Note: IBuffTarget is a small setup contract so the manager can stay application-level.
    /// </summary>
    public class EncounterTrapBuffTargetAdapter : MonoBehaviour, IBuffTarget
    {
        EncounterControllerTrap _encounterControllerTrap;

        public event Action OnDefeated;

        void Awake()
        {
            _encounterControllerTrap = GetComponent<EncounterControllerTrap>();

            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
        }

        public GameObject GetGameObject()
        {
            // Falls back to the adapter's own GameObject when the controller or its entity is
            // missing.
            if (_encounterControllerTrap != null && _encounterControllerTrap.EncounterGameEntity != null)
            {
                return _encounterControllerTrap.EncounterGameEntity.gameObject;
            }
            return gameObject;
        }

        void OnEncounterEnd(EncounterEndEvent eventData)
        {
            // Only this trap's own encounter counts. The outcome is not checked, so any end of it
            // raises OnDefeated and BuffManager clears its buffs.
            if (eventData.EncounterController != _encounterControllerTrap)
            {
                return;
            }
            OnDefeated?.Invoke();
        }

        public void InvokeOnBuffUpdated(List<BuffBehaviour> buffList)
        {
            BuffBubbleBar.Present(transform, buffList);
        }

        public void Heal(int amount)
        {
        }

        public void Damage(DamageTypeEnum type, int amount)
        {
        }

        public void SetBlockExploration(bool blocked)
        {
        }

        public void ResetBlockExploration()
        {
        }

        public int GetHealthValue()
        {
            return 0;
        }

        public int GetAttackValue()
        {
            return 0;
        }

        public void ModifyAttackValue(int newAttack)
        {
        }
    }
}

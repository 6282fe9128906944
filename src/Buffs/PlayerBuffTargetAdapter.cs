/*
 * Connects the player to the buff system. Defeat comes from the global player-defeat event, and
 * changes to the buff list are broadcast as a player event rather than drawn as bubbles. Health,
 * attack, healing and damage all go to the PlayerInstance on the same GameObject.
 */
using Buffs.BuffBehaviours;
using Combat;
using Enums;
using Events;
using Player;
using System;
using System.Collections.Generic;
using UI.Buffs;
using UnityEngine;

namespace Buffs
{
    /// <summary>
    /// Buff target adapter for player-owned buffs.
    /// </summary>
    public class PlayerBuffTargetAdapter : MonoBehaviour, IBuffTarget
    {
        PlayerInstance _playerInstance;

        public event Action OnDefeated;

        public GameObject GetGameObject()
        {
            // BuffManager matches damage event targets against this object to route hits on the
            // player to player buffs.
            return _playerInstance.gameObject;
        }

        void Awake()
        {
            _playerInstance = GetComponent<PlayerInstance>();

            GameEventDispatcher.OnPlayerDefeat += OnPlayerDefeat;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnPlayerDefeat -= OnPlayerDefeat;
        }

        void OnPlayerDefeat(PlayerDefeatEvent eventData)
        {
            OnDefeated?.Invoke();
        }

        public void InvokeOnBuffUpdated(List<BuffBehaviour> buffList)
        {
            GameEventDispatcher.InvokeOnPlayerBuffUpdated(new PlayerBuffUpdatedEvent(buffList));
        }

        public void SetBlockExploration(bool blocked)
        {
            //noop
        }

        public void ResetBlockExploration()
        {
            //noop
        }

        public void Heal(int amount)
        {
            HealingLogic.HealUnit(_playerInstance, amount);
        }

        public void Damage(DamageTypeEnum type, int amount)
        {
            // Buff damage to the player goes straight through CombatLogic, tagged with the buff
            // source.
            Damage damage = new Damage(type, amount, DamageEventSourceEnum.BUFF);
            CombatLogic.InflictsDamage(damage, _playerInstance);
        }

        public int GetHealthValue()
        {
            return _playerInstance.UnitHP;
        }

        public int GetAttackValue()
        {
            return _playerInstance.UnitAttack;
        }

        public void ModifyAttackValue(int newAttack)
        {
            // A new attack value is written as the amount of the WEAPONS resource.
            _playerInstance.SetResources(ResourceTypeEnum.WEAPONS, newAttack);
        }
    }
}

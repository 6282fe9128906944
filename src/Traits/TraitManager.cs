/*
 * Owns the traits of the ITraitTarget on the same GameObject and relays lifecycle and damage hooks
 * to them in list order. Awake finds the target, subscribes to game-start and next-level events,
 * and loads any TraitSet on the same object. Both events call OnDungeonLevelStart on every trait.
 * SetupTraits shuts down the current traits before initializing the new ones, so registrations
 * such as the exploration modifier are released.
 */
using System.Collections.Generic;
using Combat;
using Events;
using Traits.TraitBehaviours;
using UnityEngine;

namespace Traits
{
    public class TraitManager : MonoBehaviour
    {
        private readonly List<TraitBehaviour> _traitList = new();
        private ITraitTarget _traitTarget;
        private bool _isDispatching;

        public IReadOnlyList<TraitBehaviour> Traits => _traitList;

        private void Awake()
        {
            _traitTarget = GetComponent<ITraitTarget>();
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnDungeonNextLevelStart += OnDungeonNextLevelStart;

            TraitSet traitSet = GetComponent<TraitSet>();
            if (traitSet != null)
                SetupTraits(traitSet);
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnDungeonNextLevelStart -= OnDungeonNextLevelStart;
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            _traitList.ForEach(trait => trait.OnDungeonLevelStart());
        }

        private void OnDungeonNextLevelStart(DungeonNextLevelStartEvent eventData)
        {
            _traitList.ForEach(trait => trait.OnDungeonLevelStart());
        }

        public void SetupTraits(TraitSet traitSet)
        {
            // Calling this again with the same set shuts down and then re-initializes the same
            // components.
            PurgeTraits();

            foreach (TraitBehaviour trait in traitSet.TraitBehaviours)
            {
                trait.Initialize(_traitTarget);
                _traitList.Add(trait);
            }
        }

        private void PurgeTraits()
        {
            _traitList.ForEach(trait => trait.ShutDown());
            _traitList.Clear();
        }

        public void ProcessIncomingDamage(Damage damage)
        {
            // One flag covers all four dispatch methods, so any hook call made while a dispatch is
            // running, such as damage dealt from inside a trait, is dropped instead of recursing.
            // Traits run in list order, and each sees the previous trait's edits to damage.Amount.
            if (_isDispatching || _traitList.Count == 0) return;
            _isDispatching = true;
            for (int i = 0; i < _traitList.Count; i++)
                _traitList[i].ProcessIncomingDamage(damage);
            _isDispatching = false;
        }

        public void NotifyDamageTaken(Damage damage, ICombatUnit owner)
        {
            if (_isDispatching || _traitList.Count == 0) return;
            _isDispatching = true;
            for (int i = 0; i < _traitList.Count; i++)
                _traitList[i].OnDamageTaken(damage, owner);
            _isDispatching = false;
        }

        public void NotifyDamageInflicted(Damage damage, ICombatUnit target)
        {
            if (_isDispatching || _traitList.Count == 0) return;
            _isDispatching = true;
            for (int i = 0; i < _traitList.Count; i++)
                _traitList[i].OnDamageInflicted(damage, target);
            _isDispatching = false;
        }

        public void ProcessCounterAttackDamage(Damage damage)
        {
            if (_isDispatching || _traitList.Count == 0) return;
            _isDispatching = true;
            for (int i = 0; i < _traitList.Count; i++)
                _traitList[i].ProcessCounterAttackDamage(damage);
            _isDispatching = false;
        }
    }
}

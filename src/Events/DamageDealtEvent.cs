/*
 * Read-only event payload describing one damage instance: the Damage value, the targeted
 * GameObject, and whether that target is the player. All three are set in the constructor, which
 * takes the target before the damage.
 */
using Combat;
using UnityEngine;

namespace Events
{
    public struct DamageDealtEvent
    {
        private Damage _damage;
        private GameObject _targetUnit;
        private bool _targetIsPlayer;
        public Damage Damage => _damage;
        public GameObject TargetUnit => _targetUnit;
        public bool TargetIsPlayer => _targetIsPlayer;

        public DamageDealtEvent(GameObject targetUnit, Damage damage, bool targetIsPlayer)
        {
            _targetUnit = targetUnit;
            _damage = damage;
            _targetIsPlayer = targetIsPlayer;
        }
    }
}

/*
 * Gives the player object the same ITraitTarget contract. Stat reads and writes go to
 * PlayerInstance.UnitStats, and resource grants go to PlayerInstance.AddResource, using the
 * PlayerInstance fetched once in Awake. Each failure path logs a warning and returns 0 or false
 * instead of throwing, so a trait applied to an incomplete player object is skipped rather than
 * stopping the caller.
 */
using Enums;
using Player;
using Stats;
using UnityEngine;

namespace Traits
{
    public class PlayerTraitTargetAdapter : MonoBehaviour, ITraitTarget
    {
        private PlayerInstance _playerInstance;

        private void Awake()
        {
            // Nothing is logged if the component is absent; the absence is reported by a warning
            // each time a method is called.
            _playerInstance = GetComponent<PlayerInstance>();
        }

        public GameObject GetGameObject() => gameObject;

        public float GetStat(StatID statID)
        {
            if (_playerInstance == null)
            {
                Debug.LogWarning("PlayerInstance component is missing.");
                return 0f;
            }

            return _playerInstance.UnitStats.GetValue(statID);
        }

        public bool TryAddResource(ResourceTypeEnum resourceType, int amount)
        {
            // TryAddResource(type, 0) returns false and never calls AddResource. Nonzero amounts,
            // negative ones included, go through unchanged.
            if (_playerInstance == null || amount == 0)
            {
                Debug.LogWarning("PlayerInstance component is missing or amount is zero.");
                return false;
            }

            _playerInstance.AddResource(resourceType, amount);
            return true;
        }

        public bool TryAddStat(StatID statID, int amount)
        {
            if (_playerInstance == null || amount == 0)
            {
                Debug.LogWarning("PlayerInstance component is missing or amount is zero.");
                return false;
            }
            
            _playerInstance.UnitStats.AddStat(statID, amount);
            return true;
        }
        
        public bool TrySetStat(StatID statID, int amount)
        {
            // Zero is not rejected here, since setting a stat to 0 is a real change.
            if (_playerInstance == null)
            {
                Debug.LogWarning("PlayerInstance component is missing.");
                return false;
            }
            
            _playerInstance.UnitStats.SetStat(statID, amount);
            return true;
        }
    }
}

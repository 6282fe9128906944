/*
 * Lets the trait system work on a creature entity through ITraitTarget. Stats are read from and
 * written to the UnitStats of the GameEntityCreature found on the same object in Awake. If no
 * creature is present, reads return 0 and every write returns false. A resource grant always fails
 * with a warning, because an entity holds no resources.
 */
using Enums;
using GameEntities;
using Stats;
using UnityEngine;

namespace Traits
{
    public class GameEntityTraitTargetAdapter : MonoBehaviour, ITraitTarget
    {
        private GameEntityCreature _gameEntityCreature;
        
        private void Awake()
        {
            // The lookup runs once, here, so a GameEntityCreature added to the object later is
            // never picked up.
            _gameEntityCreature = GetComponent<GameEntityCreature>();
            
            if (_gameEntityCreature == null)
                Debug.LogWarning($"[GameEntityTraitTargetAdapter] No GameEntityCreature on '{name}': its traits have no stats to act on.");
        }

        public GameObject GetGameObject() => gameObject;

        public float GetStat(StatID statID) =>
            _gameEntityCreature != null ? _gameEntityCreature.UnitStats.GetValue(statID) : 0f;

        public bool TryAddResource(ResourceTypeEnum resourceType, int amount)
        {
            // A game entity owns no resources.
            Debug.LogWarning($"[{nameof(GameEntityTraitTargetAdapter)}] '{name}' was asked for {amount} {resourceType}: a game entity has no resources. Is a hero-only trait authored on this entity?");
            return false;
        }

        public bool TryAddStat(StatID statID, int amount)
        {
            // A zero amount returns false without touching the stats, so the caller learns that
            // nothing was applied.
            if (_gameEntityCreature == null || amount == 0)
                return false;
            
            _gameEntityCreature.UnitStats.AddStat(statID, amount);
            return true;
        }
        
        public bool TrySetStat(StatID statID, int amount)
        {
            // Setting a stat to 0 is a valid request, so only a missing creature makes this fail.
            if (_gameEntityCreature == null)
                return false;
            
            _gameEntityCreature.UnitStats.SetStat(statID, amount);
            return true;
        }
    }
}

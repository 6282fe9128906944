/*
 * Keeps a registry of live buff behaviours and allows at most one live buff per unique tag.
 * Registering a unique buff asks the earlier holder's BuffManager to remove it, then hands the tag
 * to the newcomer. At game end, every registered buff's manager clears all of its buffs. The
 * tooltip helpers read the same list to redraw durations and to find the unexpired buffs spawned
 * from a given prefab.
 */
using System.Collections.Generic;
using Buffs.BuffBehaviours;
using Events;
using UnityEngine;

namespace Buffs
{
    public class BuffGlobalManager : MonoBehaviour
    {
        void Awake()
        {
            GameEventDispatcher.OnGameEnd += OnGameEnd;
        }

        void OnGameEnd(GameEndEvent eventData)
        {
            // Copy: clearing a buff can unregister it from this list while it is iterated
            foreach (BuffBehaviour buff in _buffBehaviourList.ToArray())
            {
                buff.BuffManager.ClearAllBuffs();
            }
        }

        /// <summary>
        /// Re-draws the duration display of every live buff right now - e.g. when the buffs
        /// tooltip is opened, so it shows the current remaining time. Buffs that have expired
        /// are skipped.
        /// </summary>
        public void RefreshDurationVisuals()
        {
            foreach (BuffBehaviour buff in _buffBehaviourList.ToArray())
            {
                // The null test also catches destroyed Unity objects that are still in the list.
                if (buff != null && !buff.HasExpired()) buff.RefreshDurationVisual();
            }
        }

        /// <summary>
        /// Live runtime buffs that came from the given prefab - what the active-buffs tooltip shows.
        /// Expired ones are filtered out through HasExpired.
        /// </summary>
        public List<BuffBehaviour> GetLiveBuffsFrom(BuffBehaviour buffBehaviourPrefab)
        {
            List<BuffBehaviour> result = new List<BuffBehaviour>();
            if (buffBehaviourPrefab == null)
            {
                return result;
            }
            // The loop iterates the live list directly, with no copy, because nothing in this loop
            // adds to it or removes from it.
            foreach (BuffBehaviour buffBehaviour in _buffBehaviourList)
            {
                if (buffBehaviour != null && buffBehaviour.SourcePrefab == buffBehaviourPrefab && !buffBehaviour.HasExpired())
                {
                    result.Add(buffBehaviour);
                }
            }
            return result;
        }

        public void RegisterBuffBehaviour(BuffBehaviour buffBehaviour)
        {
            Debug.Log($"BuffGlobalManager : Registering {buffBehaviour} : {buffBehaviour.DungeonUniqueTag}");
            _buffBehaviourList.Add(buffBehaviour);

            // Uniqueness is only enforced when IsUnique holds. Other buffs sharing a tag just
            // coexist in the list.
            if (buffBehaviour.IsUnique())
            {
                Debug.Log($"BuffGlobalManager : Registering Unique buff with tag {buffBehaviour.DungeonUniqueTag}");
                if (_uniqueTagMapping.ContainsKey(buffBehaviour.DungeonUniqueTag))
                {
                    Debug.Log("BuffGlobalManager : Unique buff with same tag found");
                    // The previous holder is removed through its own manager. The tag is
                    // reassigned just below either way, so the newly registered buff always ends
                    // up owning the tag.
                    _uniqueTagMapping[buffBehaviour.DungeonUniqueTag].BuffManager.RemoveBuff(_uniqueTagMapping[buffBehaviour.DungeonUniqueTag]);
                }
                _uniqueTagMapping[buffBehaviour.DungeonUniqueTag] = buffBehaviour;
            }
        }

        public void UnregisterBuffBehaviour(BuffBehaviour buffBehaviour)
        {
            // An unknown buff only logs an error. The list and the tag mapping stay untouched.
            if(!_buffBehaviourList.Contains(buffBehaviour))
            {
                Debug.LogError("BuffGlobalManager unregistering non registered BuffBehaviour");
            }
            else
            {
                _buffBehaviourList.Remove(buffBehaviour);
                if (buffBehaviour.IsUnique())
                {
                    if (_uniqueTagMapping.ContainsKey(buffBehaviour.DungeonUniqueTag))
                    {
                        _uniqueTagMapping.Remove(buffBehaviour.DungeonUniqueTag);
                    }
                    else
                    {
                        Debug.LogError("BuffGlobalManager Removing an Unique buff that wasn't mapped");
                    }
                }
            }
        }
        
        List<BuffBehaviour> _buffBehaviourList = new List<BuffBehaviour>();
        /// <summary>
        /// Maps each unique tag to the buff that currently holds it.
        /// </summary>
        Dictionary<string, BuffBehaviour> _uniqueTagMapping = new Dictionary<string, BuffBehaviour>();
    }
}

/*
 * Keeps a static registry mapping each HeroId to its HeroDefinition, shared by all HeroManager
 * instances and filled from two sides. Each HeroDefinition adds itself in Awake, and Start walks
 * the inspector list to register any still missing and set up their stat tables. Lookups go
 * through GetHeroDefinition, which logs and returns null when nothing matches. The first
 * definition registered for an Id wins, and a different one with the same Id is rejected with an
 * error.
 */
using Cards;
using Enums;
using System.Collections.Generic;
using Units;
using UnityEngine;


namespace Heroes
{
    public class HeroManager : MonoBehaviour
    {
        /// <summary>
        /// The dictionary is static, so entries outlive any one HeroManager. A destroyed definition
        /// left in it compares equal to null under Unity's ==, so the next registration for that Id
        /// replaces it.
        /// </summary>
        private static Dictionary<HeroId, HeroDefinition> _heroDefinitionDictionary = new Dictionary<HeroId, HeroDefinition>();
        [SerializeField]
        private List<HeroDefinition> _heroDefinitionList;

        private void Start()
        {
            foreach (HeroDefinition heroDefinition in _heroDefinitionList)
            {
                // An entry already registered by Awake is not registered again, but its stat table
                // is still set up here.
                if (_heroDefinitionDictionary.TryGetValue(heroDefinition.HeroId, out HeroDefinition existingDefinition) && existingDefinition != null)
                {
                    // A different object with the same Id is only reported, and the registered one
                    // stays.
                    if (existingDefinition != heroDefinition)
                    {
                        Debug.LogError($"HERO_MANAGER : HeroDefinition with HeroId {heroDefinition.HeroId} already exists");
                    }
                    else if (heroDefinition.TryGetComponent(out UnitDefinition registeredUnitDefinition))
                    {
                        registeredUnitDefinition.SetupStatTable();
                    }
                }
                else
                {
                    UnitDefinition unitDefinition;
                    // A definition that reaches this branch is registered only if it carries a
                    // UnitDefinition. AddHeroDefinition registers without that check.
                    if (!heroDefinition.TryGetComponent(out unitDefinition))
                    {
                        Debug.LogError($"HERO_MANAGER : HeroDefinition with HeroId {heroDefinition.HeroId} has no UnitDefinition component");
                    }
                    else
                    {
                        unitDefinition.SetupStatTable();
                        _heroDefinitionDictionary[heroDefinition.HeroId] = heroDefinition;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, so any change the caller makes alters the registry itself.
        /// </summary>
        public static Dictionary<HeroId, HeroDefinition> GetHeroDefinitions()
        {
            return _heroDefinitionDictionary;
        }

        public static void AddHeroDefinition(HeroDefinition heroDefinition)
        {
            if (heroDefinition == null)
            {
                Debug.LogError("HERO_MANAGER : Cannot add null HeroDefinition");
                return;
            }

            if (_heroDefinitionDictionary.TryGetValue(heroDefinition.HeroId, out HeroDefinition existingDefinition) && existingDefinition != null)
            {
                if (existingDefinition != heroDefinition)
                {
                    Debug.LogError($"HERO_MANAGER : HeroDefinition with HeroId {heroDefinition.HeroId} already exists");
                }
                return;
            }

            _heroDefinitionDictionary[heroDefinition.HeroId] = heroDefinition;
        }

        public static HeroDefinition GetHeroDefinition(HeroId heroId)
        {
            // An empty registry and a missing Id both log and return null, so callers must check
            // the result. For a missing Id, every registered Id is also logged.
            if (_heroDefinitionDictionary.Count == 0)
            {
                Debug.LogError("HERO_MANAGER : HeroDefinition list is empty");
                return null;
            }

            if (_heroDefinitionDictionary.TryGetValue(heroId, out HeroDefinition heroDefinition))
            {
                return heroDefinition;
            }

            Debug.LogError($"HERO_MANAGER : No HeroDefinition found for HeroId {heroId}");
            Debug.LogError($"HERO_MANAGER : _heroDefinitionDictionary = [{string.Join(", ", _heroDefinitionDictionary.Keys)}]");

            return null;
        }
    }
}

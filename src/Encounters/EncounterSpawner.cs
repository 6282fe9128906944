/*
 * Base for objects that roll an encounter for a dungeon level and instantiate it. Subclasses
 * implement the roll and draw their candidates from the assigned pack, or from the game setup's
 * default pack when none is set. Spawning instantiates the definition's controller prefab, then
 * initializes it with the definition.
 */
using System.Linq;
using Managers;
using UnityEngine;

namespace Encounters
{
    public abstract class EncounterSpawner : MonoBehaviour
    {
        // ***************
        // === Variables ===
        // ***************

        [SerializeField] protected EncounterDefinitionPack _encounterDefinitionPack;

        // ***************
        // === Methods ===
        // ***************

        public abstract EncounterDefinition SelectEncounterDefinition(int dungeonLevel);

        /// <summary>
        /// Parents the spawned controller under the definition's own spawner object, so that object
        /// must be set.
        /// </summary>
        public static EncounterController SpawnEncounter(EncounterDefinition encounterDefinition)
        {
            return SpawnEncounter(encounterDefinition, encounterDefinition.EncounterSpawnerObject.transform);
        }

        public static EncounterController SpawnEncounter(EncounterDefinition encounterDefinition, Transform transform)
        {
            // The instance is parented under the given transform.
            GameObject spawned = GameObject.Instantiate(encounterDefinition.EncounterControllerPrefab, transform);
            // Linq First throws if the prefab has no EncounterController component, so every
            // controller prefab needs one.
            EncounterController encounter = spawned.GetComponents<EncounterController>().First();
            // Initialize runs after instantiation, so the controller's own Awake and OnEnable run
            // before it has a definition.
            encounter.Initialize(encounterDefinition);

            return encounter;
        }

        /// <summary>
        /// The definitions of this spawner's pack, or of the game setup's default pack when none is assigned.
        /// </summary>
        protected EncounterDefinition[] GetEncounterDefinitions(int dungeonLevel)
        {
            if (_encounterDefinitionPack == null)
            {
                // Without an assigned pack, the spawner falls back to the game setup's default
                // pack, which can itself be a master pack that selects by level range.
                return GlobalManager.GameManager.CurrentGameSetupData.DefaultEncounterDefinition.GetEncounterDefinitions(dungeonLevel);
            }
            else
            {
                return _encounterDefinitionPack.GetEncounterDefinitions(dungeonLevel);
            }
        }
    }
}

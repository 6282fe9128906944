/*
 * Picks the first encounter definition for the dungeon level and records this object as its
 * spawner.
 */
using Encounters;
using Managers;
using UnityEngine;

namespace Encounters.SpawnLogics
{
    public class EncounterSpawnerFixed : EncounterSpawner
    {
        public override EncounterDefinition SelectEncounterDefinition(int dungeonLevel)
        {
            // Indexing [0] throws when the level has no definitions.
            EncounterDefinition encounterDefinition = GetEncounterDefinitions(dungeonLevel)[0];
            encounterDefinition.SetEncounterSpawnerObject(gameObject);
            return encounterDefinition;
        }
    }
}

/*
 * Walks the level's definitions in list order and takes the first one eligible for that level. It
 * marks this object as that entry's spawner and returns the definition the entry resolves for the
 * level.
 */
using Encounters;
using Managers;
using System.Collections.Generic;

namespace Encounters.SpawnLogics
{
    public class EncounterSpawnerRandom : EncounterSpawner
    {
        public override EncounterDefinition SelectEncounterDefinition(int dungeonLevel)
        {
            IReadOnlyList<EncounterDefinition> encounterDefinitions = GetEncounterDefinitions(dungeonLevel);
            
            foreach (EncounterDefinition encounterDefinition in encounterDefinitions)
            {
                if (encounterDefinition.IsEligible(dungeonLevel))
                {
                    encounterDefinition.SetEncounterSpawnerObject(gameObject);
                    return encounterDefinition.GetEncounterDefinition(dungeonLevel);
                }
            }
            
            // Also reached when the list is empty.
            return null;
        }
    }
}

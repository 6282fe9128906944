/*
 * Queries the global encounter list by type, deployment, reachability, game entity and family, and
 * filters or strips encounters by buff properties through their BuffManager. Every query excludes
 * non-deployed encounters unless it passes alsoNonDeplyed as true, and each query returns a new
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Encounters;
using Buffs;
using Buffs.BuffBehaviours;
using Enums;
using UnityEngine;

namespace Helpers
{
    public class DungeonEncounterHelper
    {
        public static List<T> GetAllEncounterControllersOfType<T>(bool alsoNonDeplyed = false)
            where T : EncounterController
        {
            List<T> returnList = new();
            foreach (var encounter in EncounterController.GlobalEncounterList)
            {
                // The type pattern is false for null references, so null entries are skipped
                // without a separate check.
                if (encounter is T castedEncounter)
                {
                    if (alsoNonDeplyed || encounter.Deployed)
                        returnList.Add(castedEncounter);
                }
            }

            return returnList;
        }

        public static List<EncounterControllerCombat> GetAllReachableCombatEncounters()
        {
            // Uses the default flag, so only deployed encounters are considered.
            return GetAllEncounterControllersOfType<EncounterControllerCombat>()
                .FindAll(encounter => encounter.Reachable);
        }

        public static List<EncounterControllerCombat> GetAllCombatEncountersHavingBuffType(
            BuffPropertiesEnum buffProperties = BuffPropertiesEnum.NONE)
        {
            return GetAllEncountersOfTypeAndHavingBuffType<EncounterControllerCombat>(buffProperties);
        }
        public static List<T> GetAllEncountersOfTypeAndHavingBuffType<T>(BuffPropertiesEnum buffProperties = BuffPropertiesEnum.NONE)
            where T : EncounterController
        {
            var returnList = GetAllEncounterControllersOfType<T>();

            // NONE disables filtering and returns every deployed encounter of type T. Otherwise,
            // encounters without a BuffManager component are dropped.
            if (buffProperties != BuffPropertiesEnum.NONE)
            {
                returnList = returnList
                    .Where(encounter =>
                    {
                        encounter.TryGetComponent(out BuffManager buffManager);
                        if (buffManager == null) return false;
                        return buffManager.HasBuffWithProperties(buffProperties);
                    })
                    .ToList();
            }
            return returnList;
        }

        public static void RemoveBuffType(EncounterController encounterController, BuffPropertiesEnum buffProperties)
        {
            // Does nothing when the encounter has no BuffManager component.
            if (encounterController.TryGetComponent(out BuffManager buffManager))
            {
                buffManager
                    .GetBuffsWithProperties(buffProperties).ForEach(
                        (BuffBehaviour buff) => { buffManager.RemoveBuff(buff); });
            }
        }

        public static List<EncounterController> GetAllEncounterForThisEntity(GameEntityId gameEntityId,
            bool alsoNonDeplyed = false)
        {
            // Null encounters, and encounters without a game entity, are skipped before the ID
            // comparison.
            return EncounterController.GlobalEncounterList.FindAll(encounter =>
                encounter != null
                && encounter.EncounterGameEntity != null
                && encounter.EncounterGameEntity.ID == gameEntityId && (alsoNonDeplyed || encounter.Deployed
                )
            );
        }

        public static List<EncounterController> GetAllEncounterForThisFamily(
            EntityFamilyTypeEnum family, bool alsoNonDeplyed = false)
        {
            // Same null checks as GetAllEncounterForThisEntity, with membership decided by
            // GameEntityHelper.IsInFamily.
            return EncounterController.GlobalEncounterList.FindAll(encounter =>
                encounter != null
                && encounter.EncounterGameEntity != null
                && GameEntityHelper.IsInFamily(encounter.EncounterGameEntity.ID, family)
                && (alsoNonDeplyed || encounter.Deployed)
            );
        }
    }
}

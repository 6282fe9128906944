/*
 * A designer-edited asset lists, per action point maximum, the combat encounters needed to reach
 * the next maximum, and one try-method looks that number up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Guild
{
    [CreateAssetMenu(fileName = "ActionPointProgression", menuName = "NordetraAssets/Action Point Progression (Kills)")]
    public class ActionPointProgression : ScriptableObject
    {
        [SerializeField] private List<int> _killTo = new();

        /// <summary>
        /// Combat encounters needed at <paramref name="currentActionPointMax"/> to reach the next max.
        /// </summary>
        public bool TryGetCombatEncountersRequiredForNextActionPointMax(
            int currentActionPointMax,
            out int requiredEncounters)
        {
            requiredEncounters = 0;
            if (_killTo == null || _killTo.Count == 0)
            {
                return false;
            }

            // The table starts at a maximum of 1. A maximum of 3 reads entry 2, and a maximum of 0
            // or below fails.
            int tableIndex = currentActionPointMax - 1;
            if (tableIndex < 0 || tableIndex >= _killTo.Count)
            {
                return false;
            }

            // Entries of zero or below are raised to 1, so a successful lookup never asks for zero
            // encounters.
            requiredEncounters = Mathf.Max(1, _killTo[tableIndex]);
            return true;
        }
    }
}

/*
 * Condition that tests the setup data's dungeon level against an inspector-set list of allowed
 * levels, with an explicit rule for an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Objective.Conditions
{
    // Becomes available only when the current dungeon floor is one of the listed levels.
    [Serializable]
    public class GameObjectiveConditionDungeonLevel : GameObjectiveCondition
    {
        [SerializeField]
        private List<int> _allowedDungeonLevels = new List<int>();

        public override bool IsSatisfied(GameObjectiveSetupData setupData)
        {
            // An empty list never matches; the warning makes that visible and reports the current
            // level.
            if (_allowedDungeonLevels.Count == 0)
            {
                UnityEngine.Debug.LogWarning($"{Describe()}: empty allowed dungeon level list, treating as not satisfied (current dungeon level {setupData.DungeonLevel}).");
                return false;
            }

            return _allowedDungeonLevels.Contains(setupData.DungeonLevel);
        }

        public override string Describe()
        {
            // Joins the allowed levels with commas, so levels 1, 3 and 5 read allowed=[1,3,5]; the
            // empty-list warning includes this text.
            return $"GameObjectiveConditionDungeonLevel(allowed=[{string.Join(",", _allowedDungeonLevels)}])";
        }
    }
}

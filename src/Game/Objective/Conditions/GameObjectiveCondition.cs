/*
 * Serializable base for objective conditions: subclasses judge setup data, and Describe defaults
 * to the runtime type name.
 */
using System;

namespace Game.Objective.Conditions
{
    [Serializable]
    public abstract class GameObjectiveCondition
    {
        public abstract bool IsSatisfied(GameObjectiveSetupData setupData);

        public virtual string Describe()
        {
            return GetType().Name;
        }
    }
}

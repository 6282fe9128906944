/*
 * Base for state conditions. Subclasses must answer IsMet and may optionally override
 * OnStateEnter.
 */
using UnityEngine;

namespace GameRules.StateConditions
{
    public abstract class StateCondition : MonoBehaviour
    {
        public abstract bool IsMet();

        public virtual void OnStateEnter() { }
    }
}

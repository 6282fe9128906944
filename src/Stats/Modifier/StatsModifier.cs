/*
 * Base for a change to one stat: each modifier holds the stat it targets, its operand and a
 * priority that the subclass sets in its constructor, and Apply returns the changed value.
 */
namespace Stats.Modifier
{
    public abstract class StatsModifier
    {
        protected readonly StatID statID;
        protected readonly float operationValue;
        protected ModifierPriority priority;

        public abstract float Apply(float currentValue);

        public StatID StatID => statID;
        
        public ModifierPriority Priority => priority;

        public float Value => operationValue;
        
        protected StatsModifier(StatID statID, float value)
        {
            this.statID = statID;
            this.operationValue = value;
        }
    }
}

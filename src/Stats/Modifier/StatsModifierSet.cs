/*
 * Replaces the running stat value with its own value under the SET priority, ignoring the input.
 */
namespace Stats.Modifier
{
    public class StatsModifierSet : StatsModifier
    {
        public StatsModifierSet(StatID statID, float value) : base(statID, value)
        {
            priority = ModifierPriority.SET;
        }

        public override float Apply(float currentValue)
        {
            return currentValue = operationValue;
        }
    }
}

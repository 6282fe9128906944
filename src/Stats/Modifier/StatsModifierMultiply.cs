/*
 * Scales the running stat value by its factor under the MULTIPLY priority, so 10 with 1.5 gives
 * 15.
 */
namespace Stats.Modifier
{
    public class StatsModifierMultiply : StatsModifier
    {
        public StatsModifierMultiply(StatID statID, float value) : base(statID, value)
        {
            priority = ModifierPriority.MULTIPLY;
        }

        public override float Apply(float currentValue)
        {
            return currentValue * operationValue;
        }
    }
}

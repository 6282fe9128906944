/*
 * Adds its value to the running stat value under the ADD priority, so 10 with +3 gives 13.
 */
namespace Stats.Modifier
{
    public class StatsModifierAdd : StatsModifier
    {
        public StatsModifierAdd(StatID statID, float value) : base(statID, value)
        {
            priority = ModifierPriority.ADD;
        }

        public override float Apply(float currentValue)
        {
            return currentValue + operationValue;
        }
    }
}

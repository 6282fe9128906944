/*
 * Heals the target by the primary amount on apply and at each turn start, emitting the amount as a
 * "+N" message.
 */
namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourHealingOverTime : BuffBehaviour
    {
        public override void OnApply()
        {
            HealTurn();
        }
        public override void OnTurnStart()
        {
            HealTurn();
        }
        protected void HealTurn()
        {
            _buffTarget.Heal(_primaryAmount);
            EmitMessage("+" + _primaryAmount.ToString());
        }
    }
}

/*
 * Buff whose only effect is reporting that it prevents triggers.
 */
namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourJam : BuffBehaviour
    {
        public override bool PreventsTrigger => true;
    }
}

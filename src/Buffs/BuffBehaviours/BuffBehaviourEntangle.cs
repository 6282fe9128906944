/*
 * Lifts the target's exploration block and resumes exploration on apply, then resets the block on
 * expire. The first damage taken that is not from a SPROUT source makes the target take 1 physical
 * damage, only once; the charge count stores whether that hit happened, so a restored buff keeps
 * it.
 */
using Enums;
using Events;
using static Managers.GlobalManager;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourEntangle : BuffBehaviour
    {
        bool _damageDealt;

        public override void OnApply()
        {
            _buffTarget.SetBlockExploration(false);
            GameManager.ProcedWithExploration();
        }

        public override void OnDamageTaken(DamageDealtEvent eventData)
        {
            if (eventData.Damage != null && eventData.Damage.Source == DamageEventSourceEnum.SPROUT)
            {
                return;
            }

            if (_damageDealt)
            {
                return;
            }

            _buffTarget.Damage(DamageTypeEnum.PHYSICAL, 1);
            _damageDealt = true;
        }

        public override int CaptureCharges()
        {
            return _damageDealt ? 1 : 0;
        }

        public override void ApplyCharges(int charges)
        {
            _damageDealt = charges > 0;
        }

        public override void OnExpire()
        {
            _buffTarget.ResetBlockExploration();
        }
    }
}

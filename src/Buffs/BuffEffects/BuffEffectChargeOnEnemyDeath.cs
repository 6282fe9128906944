/*
 * While enabled, this effect adds one charge to its controller whenever any combat encounter ends.
 * Encounter ends that are not combat are ignored.
 */
using Events;
using Managers;

namespace Buffs.BuffEffects
{
    public class BuffEffectChargeOnEnemyDeath : BuffEffect
    {
        void OnEnable()
        {
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
        }

        void OnDisable()
        {
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
        }

        void OnEncounterEnd(EncounterEndEvent eventData)
        {
            if (!eventData.IsCombat())
            {
                return;
            }

            _controller.AddCharge(1);
        }
    }
}

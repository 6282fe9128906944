/*
 * Two cancellable damage events: one raised before the player deals damage, tagged with its
 * source, and one before the player takes damage. IsCancelled starts false, only CancelDamage sets
 * it, and nothing clears it again. Being structs, the flag is set only on the copy CancelDamage is
 * called on.
 */
namespace Events
{

    public struct BeforePlayerDealDamageEvent
    {
        private DamageEventSourceEnum _source;
        private Combat.Damage _damage;
        private bool _isCancelled;

        public DamageEventSourceEnum Source => _source;
        public Combat.Damage Damage => _damage;
        public bool IsCancelled => _isCancelled;

        /// <summary>
        /// Every new event starts uncancelled; the source records where the outgoing damage came
        /// from.
        /// </summary>
        public BeforePlayerDealDamageEvent(Combat.Damage damage, DamageEventSourceEnum source)
        {
            _damage = damage;
            _source = source;
            _isCancelled = false;
        }

        public void CancelDamage()
        {
            _isCancelled = true;
        }
    }


    public struct BeforePlayerTakeDamageEvent
    {
        private Combat.Damage _damage;
        private bool _isCancelled;

        public Combat.Damage Damage => _damage;
        public bool IsCancelled => _isCancelled;

        public BeforePlayerTakeDamageEvent(Combat.Damage damage)
        {
            _damage = damage;
            _isCancelled = false;
        }

        public void CancelDamage()
        {
            _isCancelled = true;
        }
    }
}

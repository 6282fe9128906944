/*
 * Payload carrying the player's current buffs. It holds the list reference it was given, so later
 * changes to that list show through it.
 */
using System.Collections.Generic;
using Buffs.BuffBehaviours;

namespace Events
{
    public struct PlayerBuffUpdatedEvent
    {
        private List<BuffBehaviour> _currentBuffs;

        public List<BuffBehaviour> CurrentBuffs => _currentBuffs;

        public PlayerBuffUpdatedEvent(List<BuffBehaviour> currentBuffs)
        {
            _currentBuffs = currentBuffs;
        }
    }
}

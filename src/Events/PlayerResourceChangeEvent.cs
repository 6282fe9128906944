/*
 * Payload for a change in one player resource, holding the amounts before and after the change.
 */
using Enums;

namespace Events
{
    public struct PlayerResourceChangeEvent
    {
        private ResourceTypeEnum _resourceType;
        private int _previousAmount;
        private int _currentAmount;

        public ResourceTypeEnum ResourceType => _resourceType;
        public int PreviousAmount => _previousAmount;
        public int CurrentAmount => _currentAmount;
        /// <summary>
        /// Computed on each read as current minus previous: going from 10 to 7 gives -3, and going
        /// from 7 to 10 gives 3.
        /// </summary>
        public int Delta => _currentAmount - _previousAmount;

        public PlayerResourceChangeEvent(ResourceTypeEnum resourceType, int previousAmount, int currentAmount)
        {
            _resourceType = resourceType;
            _previousAmount = previousAmount;
            _currentAmount = currentAmount;
        }
    }
}

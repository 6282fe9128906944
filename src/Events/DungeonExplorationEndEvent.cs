/*
 * Read-only event payload passing an ExplorationObserver reference to subscribers; only the
 * constructor ever writes that reference.
 */
using Dungeon;

namespace Events
{
    public struct DungeonExplorationEndEvent
    {
        private ExplorationObserver _explorationObserver;
        public ExplorationObserver ExplorationObserver => _explorationObserver;

        public DungeonExplorationEndEvent(ExplorationObserver explorationObserver)
        {
            _explorationObserver = explorationObserver;
        }
    }
}

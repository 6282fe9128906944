/*
 * Read-only event payload carrying a single dungeon shift count set through its constructor.
 */
namespace Events
{
    public struct DungeonShiftEvent
    {
        private int _dungeonShiftCount;
        public int DungeonShiftCount => _dungeonShiftCount;

        public DungeonShiftEvent(int dungeonShiftCount)
        {
            _dungeonShiftCount = dungeonShiftCount;
        }
    }
}

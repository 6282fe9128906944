/*
 * Read-only event payload carrying the direction of a board movement as a TileRotationEnum value.
 */
using Enums;

namespace Events
{
    public struct DungeonBoardMovedEvent
    {
        private TileRotationEnum _direction;
        public TileRotationEnum Direction => _direction;
        public DungeonBoardMovedEvent(TileRotationEnum direction)
        {
            _direction = direction;
        }
    }
}

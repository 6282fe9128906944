/*
 * Read-only event payload with one SmoothedMovement flag, which is false when the constructor gets
 * no argument.
 */
namespace Events
{
    public struct DungeonTilePlacedMovementEndEvent
    {
        private bool _smoothedMovement;
        public bool SmoothedMovement => _smoothedMovement;

        public DungeonTilePlacedMovementEndEvent(bool smoothedMovement = false)
        {
            _smoothedMovement = smoothedMovement;
        }
    }
}

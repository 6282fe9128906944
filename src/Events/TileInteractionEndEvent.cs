namespace Events
{
    /// <summary>
    /// Raised when a tile interaction ends or is aborted.
    /// </summary>
    public struct TileInteractionEndEvent
    {
    }
}

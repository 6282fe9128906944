namespace UI.Positioning
{
    /// <summary>
    /// Screen side (Top/Bottom/Left/Right) where the tooltip should appear relative to its anchor.
    /// </summary>
    public enum UIPositioningSide
    {
        /// <summary>
        /// Side of the anchor the tooltip is placed on.
        /// </summary>
        Top,
        Bottom,
        Left,
        Right,
    }
}

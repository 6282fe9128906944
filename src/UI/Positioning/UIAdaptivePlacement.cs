using UnityEngine;

namespace UI.Positioning
{
    /// <summary>
    /// One placement attempt for a tooltip: which side of the source it opens on, at what screen distance, and an extra offset.
    /// </summary>
    [System.Serializable]
    public struct UIAdaptivePlacement
    {
        [Tooltip("Which side of the source the panel opens on, before the fallback when it does not fit.")]
        public UIPositioningSide Side;

        /// <summary>
        /// Screen pixels, unlike Offset, which is in canvas units.
        /// </summary>
        [Tooltip("Gap between the source and the measured panel, in screen pixels (the meaning of UIAdaptivePositioning's own distance).")]
        public int Distance;

        /// <summary>
        /// Applied after the side and distance are resolved, so it is not counted when checking
        /// whether the panel fits.
        /// </summary>
        [Tooltip("Nudge applied after placement, in the tooltip canvas's units.")]
        public Vector2 Offset;

        public UIAdaptivePlacement(UIPositioningSide side, int distance, Vector2 offset)
        {
            Side = side;
            Distance = distance;
            Offset = offset;
        }
    }
}

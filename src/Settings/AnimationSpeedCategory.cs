namespace Settings
{
    /// <summary>
    /// Independent delay channels a one-shot card presentation can draw from. Each category owns
    /// its own setting, applied by category rather than to the whole play delay. Append new
    /// entries at the end; save files store the integer value.
    ///
    /// Until the corresponding setting exists, the play delay handles every presentation and leaves
    /// the categories untouched.
    /// </summary>
    public enum AnimationSpeedCategory
    {
        /// <summary>
        /// Values are saved as integers, so new categories go at the end and old numbers stay.
        /// </summary>
        NONE = 0,
        EXPLORATION = 1,
        CHAIN_DEATH = 2,
        ENGAGE = 3,
        Functional = 4
    }
}

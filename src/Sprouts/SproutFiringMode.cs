namespace Sprouts
{
    /// <summary>
    /// How often a sprout's firing fires.
    /// ON_EXPLORATION — fires with every batch of explored tiles.
    /// EVERY_ROUND    — fires once at the end of every combat round.
    /// </summary>
    public enum SproutFiringMode
    {
        /// <summary>
        /// ON_EXPLORATION fires with each batch of explored tiles; EVERY_ROUND fires at the end of
        /// each combat round.
        /// </summary>
        ON_EXPLORATION,
        EVERY_ROUND,
    }
}

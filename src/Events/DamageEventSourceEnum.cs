namespace Events
{
    /// <summary>
    /// What produced a DamageDealt event. Lets lab feedback name the source in human
    /// terms — never used as an evaluation input.
    /// </summary>
    public enum DamageEventSourceEnum
    {
        /// <summary>
        /// For display only; damage evaluation never reads it.
        /// </summary>
        CARDS,
        COMBAT,
        BUFF,
        TRAIT,
        SPROUT,
    }
}

namespace Enums
{
    /// <summary>
    /// Flags, so one encounter can be both WHILE_EXPLORING and DEFEATED or WINNER.
    /// </summary>
    [System.Flags]
    public enum EncounterOutcome
    {
        NONE = 0,
        WHILE_EXPLORING = 1 << 0,
        DEFEATED = 1 << 1,
        WINNER = 1 << 2,
        /// <summary>
        /// Carries the WHILE_EXPLORING bit, so the exploration flow handles what it triggers.
        /// </summary>
        TRIGGERED_ON_EXPLORATION = WHILE_EXPLORING | 1 << 3,
        TRIGGERED_ON_INTERACTION = 1 << 4,
        OUT_OF_EXPLORING = 1 << 5,
    }
}

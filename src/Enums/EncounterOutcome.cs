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
    }
}

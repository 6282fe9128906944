namespace Enums
{
    /// <summary>
    /// Flags: combine with |; no zero member, so an empty set has no name.
    /// </summary>
    [System.Flags]
    public enum BuffPropertiesEnum
    {
        NEGATIVE = 1 << 0,
        AFFECTS_NON_LIVINGS = 1 << 1,
        AFFLICTION = 1 << 2,
    }
}

namespace Enums
{
    /// <summary>
    /// Flags: combine with |; the empty set is NONE.
    /// </summary>
    [System.Flags]
    public enum BuffPropertiesEnum
    {
        NONE = 0,
        NEGATIVE = 1 << 0,
        AFFECTS_NON_LIVINGS = 1 << 1,
        AFFLICTION = 1 << 2,
    }
}

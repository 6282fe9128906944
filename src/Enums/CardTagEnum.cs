namespace Enums
{
    /// <summary>
    /// Flags, so a card can carry several tags; there is no zero member, so an untagged card reads
    /// as 0.
    /// </summary>
    [System.Flags]
    public enum CardTagEnum
    {
        COMBO = 1 << 0,
        AFFLICTION = 1 << 1,
        SNAP = 1 << 2,
        SACRIFICE = 1 << 3,
        SPROUT = 1 << 4,
    }
}

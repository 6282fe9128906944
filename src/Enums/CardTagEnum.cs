namespace Enums
{
    /// <summary>
    /// Flags, so a card can carry several tags; an untagged card reads as NONE.
    /// </summary>
    [System.Flags]
    public enum CardTagEnum
    {
        NONE = 0,
        COMBO = 1 << 0,
        AFFLICTION = 1 << 1,
        SNAP = 1 << 2,
        SACRIFICE = 1 << 3,
        SPROUT = 1 << 4,
    }
}

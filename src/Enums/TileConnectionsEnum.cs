namespace Enums
{
    /// <summary>
    /// Byte-backed, so the eight bits hold every connection; two slots per side, N1 and N2 for
    /// north.
    /// </summary>
    [System.Flags]
    public enum TileConnectionsEnum : byte
    {
        /// <summary>
        /// No connection. None, CLOSED and DEFAULT are other names callers use for it.
        /// </summary>
        NONE = 0,
        None = NONE,
        CLOSED = NONE,
        DEFAULT = NONE,
        N1 = 1 << 0,
        N2 = 1 << 1,
        E1 = 1 << 2,
        E2 = 1 << 3,
        S1 = 1 << 4,
        S2 = 1 << 5,
        /// <summary>
        /// O is the west side; the eight bits are all in use, so no further side bit fits in the
        /// byte.
        /// </summary>
        O1 = 1 << 6,
        O2 = 1 << 7,
    }
}

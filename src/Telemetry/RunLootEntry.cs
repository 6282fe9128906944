namespace Telemetry
{
    /// <summary>One line of a run's loot: the reference ID an item is kept by, and how many were banked.</summary>
    internal struct RunLootEntry
    {
        /// <summary>
        /// The item's reference id, as kept in the vault.
        /// </summary>
        public string Id;
        public int Count;
    }
}

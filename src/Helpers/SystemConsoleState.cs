namespace Helpers
{
    /// <summary>
    /// Process wide state for the system console window.
    /// </summary>
    public static class SystemConsoleState
    {
        /// <summary>True while the system console window is open.</summary>
        public static bool IsOpen { get; internal set; }

        /// <summary>
        /// Written only from inside this assembly; outside code can read it but not set it.
        /// </summary>
        public static bool SuppressShutdownWrites { get; internal set; }
    }
}

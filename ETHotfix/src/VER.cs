namespace ETHotfix
{
    /// <summary>
    /// Switches of this server version.
    /// </summary>
    public static class VER
    {
        /// <summary>
        /// Paid draws are sent to the log server's charge records.
        /// </summary>
        public static bool EnableChargeRecord = true;
    }
}

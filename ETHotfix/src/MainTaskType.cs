namespace ETHotfix
{
    /// <summary>
    /// Task records of the main line (Role.Task).
    /// </summary>
    public static class MainTaskType
    {
        /// <summary>
        /// The best cross-server dan reached.
        /// </summary>
        public const int ZoneDanRank = 201;

        /// <summary>
        /// Cross-server dan battles fought.
        /// </summary>
        public const int ZoneDanChallenge = 202;
    }
}

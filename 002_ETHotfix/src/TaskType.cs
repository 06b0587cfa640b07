namespace ETHotfix
{
    /// <summary>
    /// Task records a role keeps (Role.Task): counts and bests that tasks check.
    /// </summary>
    public static class TaskType
    {
        /// <summary>
        /// The best Castle Peak region reached.
        /// </summary>
        public const int CastlePeak = 101;

        /// <summary>
        /// Castle Peak battles fought.
        /// </summary>
        public const int CastlePeakCount = 102;
    }
}

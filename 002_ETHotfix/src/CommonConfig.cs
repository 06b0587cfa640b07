namespace ETHotfix
{
    /// <summary>
    /// Game-wide settings, used where a world sets none of its own.
    /// </summary>
    public static class CommonConfig
    {
        /// <summary>
        /// Level thresholds of the area train services, ascending: a level up to the n-th
        /// threshold goes to the n-th service of AreaTrainConfig.AreaTrainService.
        /// </summary>
        public static int[] AreaTrainLevel = { 10, 15, 20, 25, 30, 35, 40, 45, 50 };
    }
}

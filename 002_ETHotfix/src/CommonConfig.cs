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

        /// <summary>
        /// After a guaranteed wish, the next pity is shortened by an amount between these two.
        /// </summary>
        public static int[] ThemeDrawNextGuard = { 10, 20 };

        /// <summary>
        /// Crystal-core draw weights: [a hero of the race, an item].
        /// </summary>
        public static int[] RaceDrawAccuProp = { 100, 0 };
        public static int[] RaceDrawAccuDimmingProp = { 100, 0 };

        /// <summary>
        /// The share of a throne's level-up costs given back when it is reborn.
        /// </summary>
        public static float ThroneRebirthPec = 0.5f;

        /// <summary>
        /// The destiny arena's first season start (yyyyMMddHHmmss, game clock), the days a season
        /// lasts and the day of it the season is balanced on.
        /// </summary>
        public static string DestinyArenaSeasonStart = "20260105000000";
        public static int DestinyArenaSeasonDays = 14;
        public static int DestinyArenaBalanceDay = 13;
    }
}

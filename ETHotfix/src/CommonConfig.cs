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
        /// Diamonds of a Tohno Tower sweep, by the sweeps made before it; its length caps them.
        /// </summary>
        public static int[] ThemeTohnoTowerCost = { 0, 50, 100, 200 };

        /// <summary>
        /// What each Halloween draw also gives: (item, count) pairs.
        /// </summary>
        public static int[] HalloweenDrawExtraItems = { 3101, 1 };

        /// <summary>
        /// Auto-play scores of the mini games, [min, max] for levels 1 to 3.
        /// </summary>
        public static int[] JumpMapGameAutoScore = { 100, 200, 200, 400, 400, 800 };
        public static int[] MergeBigWatermelonAutoScore = { 500, 1000, 1000, 2000, 2000, 4000 };
        public static int[] CarnivalCardAutoScore = { 100, 300 };

        /// <summary>
        /// The cards of a carnival board, by level.
        /// </summary>
        public static int[] CarnivalCardLevelNum = { 8, 12, 16, 20 };

        /// <summary>
        /// Stacking game props: each kind can be bought this many times a run, at this many
        /// diamonds; plays: free a day, bought at most, diamonds each.
        /// </summary>
        public static int MergeBigWatermelonPropBuyLimit = 2;
        public static int MergeBigWatermelonPropCost = 20;
        public static int MiniGameDailyTimes = 3;
        public static int MergeBigWatermelonBuyLimit = 10;

        /// <summary>
        /// Likes a role gives on a rank board.
        /// </summary>
        public static int ThemeRankThumbTimes = 3;

        /// <summary>
        /// Boss relay battles: free a day, bought at most.
        /// </summary>
        public static int BossRelayDailyTimes = 1;
        public static int BossRelayBuyLimit = 5;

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

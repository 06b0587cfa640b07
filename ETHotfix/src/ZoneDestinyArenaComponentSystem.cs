using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The destiny arena's season schedule (CommonConfig): a season begins, and is balanced on
    /// its balance day.
    /// </summary>
    public static class ZoneDestinyArenaComponentSystem
    {
        public const int Begin = 1;
        public const int Balance = 2;

        /// <summary>
        /// Starts the season schedule at the game clock's season.
        /// </summary>
        public static void StartTimer(this ZoneDestinyArenaComponent self)
        {
            self.Timer?.Dispose();
            self.Timer = ChainTimer.Create("DestinyArena")
                .SetTime(CommonConfig.DestinyArenaSeasonStart)
                .SetInterval(CommonConfig.DestinyArenaSeasonDays, TimeUnitType.Day)
                .AddNode(0, Begin)
                .AddNode(CommonConfig.DestinyArenaBalanceDay * 86400, Balance)
                .SetHandler(timer =>
                {
                    self.Season = timer.Loops + 1;
                    self.State = timer.State;
                })
                .ConfigSkipLoop()
                .ConfigSkipNode();
            self.Timer.Start();
        }

        /// <summary>
        /// Builds the season schedule again from the settings and the game clock; what it is now.
        /// </summary>
        public static async ETTask<string> GMDestinyArenaTimerRepair(this ZoneDestinyArenaComponent self)
        {
            self.StartTimer();
            await ETTask.CompletedTask;
            return $"铁域争锋计时器已重建：赛季{self.Season} 状态{self.State} 赛季开始{self.Timer.StartTimeDesc}";
        }
    }
}

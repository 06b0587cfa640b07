using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The daily boss's day: it starts at today's, and each day's start moves it on.
    /// </summary>
    public static class DailyBossComponentSystem
    {
        public static void Awake(this DailyBossComponent self)
        {
            self.Day = DateMgr.Game.GetDayStartTime(DateMgr.Game.Now);
        }

        public static void OnDailyEvent(this DailyBossComponent self)
        {
            int today = DateMgr.Game.GetDayStartTime(DateMgr.Game.Now);
            if (today == self.Day)
            {
                return;
            }
            self.Day = today;
            Log.Info($"[DailyBoss] new day {DateMgr.Game.GetTimeDesc(today)}");
        }
    }
}

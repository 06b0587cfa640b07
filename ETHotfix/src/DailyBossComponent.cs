using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The cross-server daily boss (run where the app type includes DailyBoss): the day it is of.
    /// </summary>
    public class DailyBossComponent : SingleComponent<DailyBossComponent>
    {
        /// <summary>
        /// The start of the boss's day.
        /// </summary>
        public int Day;
    }
}

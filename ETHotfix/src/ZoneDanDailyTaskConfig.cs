using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A daily task of the cross-server dan: battles or wins of the day (TaskType) to reach
    /// (NeedValue), and its reward (Bonus).
    /// </summary>
    public class ZoneDanDailyTaskConfig : IConfig
    {
        public int TaskType { get; protected set; }
        public int NeedValue { get; protected set; }
    }

    [Config]
    public class ZoneDanDailyTaskConfigCategory : ACategory<ZoneDanDailyTaskConfig>
    {
        public static ZoneDanDailyTaskConfigCategory Instance;

        public override string ConfigFile => "CastlePeak/ZoneDanDailyTaskConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The robot lineup that holds the slots of a region from MinScore to MaxScore: its units at
    /// a level, and its power.
    /// </summary>
    public class CastlePeakRobotConfig : IConfig
    {
        public int Region { get; protected set; }
        public int MinScore { get; protected set; }
        public int MaxScore { get; protected set; }
        public int Lv { get; protected set; }
        public long Power { get; protected set; }
        public int[] Units { get; protected set; }

        public CastlePeakRobotConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class CastlePeakRobotConfigCategory : ACategory<CastlePeakRobotConfig>
    {
        public static CastlePeakRobotConfigCategory Instance;

        public override string ConfigFile => "CastlePeak/CastlePeakRobotConfig";

        /// <summary>
        /// A new team document (BattleUnit's form) of the robot at the slot, units in slots 1 up;
        /// null when no row holds the slot.
        /// </summary>
        public DData GetBattleData(int region, int score)
        {
            foreach (CastlePeakRobotConfig config in this.Values)
            {
                if (config.Region != region || score < config.MinScore || score > config.MaxScore)
                {
                    continue;
                }
                var units = new List<DData>();
                for (int i = 0; i < config.Units.Length; i++)
                {
                    units.Add(new DData("id", config.Units[i], "lv", config.Lv, "slot", i + 1));
                }
                return new DData("Name", BattleHelper.GetRobotName(CastlePeakConfig.BuildScore(region, score)),
                    "team", new DData("Power", config.Power, "units", units));
            }
            return null;
        }

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

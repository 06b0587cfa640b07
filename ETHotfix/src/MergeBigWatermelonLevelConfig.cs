using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A star reward of a level of the stacking game: paid once the level's best score reaches
    /// Score.
    /// </summary>
    public class MergeBigWatermelonLevelConfig : IConfig
    {
        public int Level { get; protected set; }
        public int Score { get; protected set; }
    }

    [Config]
    public class MergeBigWatermelonLevelConfigCategory : ACategory<MergeBigWatermelonLevelConfig>
    {
        public static MergeBigWatermelonLevelConfigCategory Instance;

        private Dictionary<int, List<MergeBigWatermelonLevelConfig>> m_Levels;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Levels = dict.Values.OrderBy(c => c.Id).GroupBy(c => c.Level).ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// The star rewards of a level; null for a level that has none.
        /// </summary>
        public List<MergeBigWatermelonLevelConfig> GetConfigs(int level)
        {
            return m_Levels.GetValue(level);
        }

        public override System.Type ConfigType => typeof(MergeBigWatermelonLevelConfig);
        public override string ConfigFile => "Theme/MergeBigWatermelonLevelConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

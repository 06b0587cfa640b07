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

        /// <summary>
        /// The star rewards of a level; null for a level that has none.
        /// </summary>
        public List<MergeBigWatermelonLevelConfig> GetConfigs(int level)
        {
            List<MergeBigWatermelonLevelConfig> list = dict.Values.Where(c => c.Level == level).OrderBy(c => c.Id).ToList();
            return list.Count > 0 ? list : null;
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

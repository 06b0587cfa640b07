/*
 * Holds throne level-up costs and indexes them by quality and level. After the base category has
 * loaded its rows into dict, OnInitialized copies every row into m_Levels keyed by the (Quality,
 * Level) pair. GetConfig then finds a row with one hash lookup instead of scanning all rows.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// What raising a throne of a quality from a level to the next costs, in gold and in fate
    /// stones.
    /// </summary>
    public class ThroneLevelConfig : IConfig
    {
        public int Quality { get; protected set; }
        public int Level { get; protected set; }
        public long CostGold { get; protected set; }
        public long CostStone { get; protected set; }

        public ThroneLevelConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ThroneLevelConfigCategory : ACategory<ThroneLevelConfig>
    {
        public static ThroneLevelConfigCategory Instance;

        /// <summary>
        /// Keyed by (Quality, Level). When two rows share a pair, the one enumerated later
        /// overwrites the earlier one.
        /// </summary>
        private Dictionary<(int, int), ThroneLevelConfig> m_Levels;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Levels = new Dictionary<(int, int), ThroneLevelConfig>();
            foreach (ThroneLevelConfig config in dict.Values)
            {
                m_Levels[(config.Quality, config.Level)] = config;
            }
        }

        public ThroneLevelConfig GetConfig(int quality, int level)
        {
            return m_Levels.GetValue((quality, level));
        }

        public override string ConfigFile => "ThroneLevelConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

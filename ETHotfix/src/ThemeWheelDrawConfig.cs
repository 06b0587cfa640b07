using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A reward of a wheel theme: in a group, a stage (Pool) serves the draws of a cycle up to its
    /// MaxOrder; Index 1 is the stage's big reward.
    /// </summary>
    public class ThemeWheelDrawConfig : IConfig
    {
        public int Group { get; protected set; }
        public int Pool { get; protected set; }
        public int MaxOrder { get; protected set; }
        public int Index { get; protected set; }
        public int Weight { get; protected set; }
        public float Prop { get; protected set; }
        public bool IsBigReward { get; protected set; }
        public int ClassId { get; protected set; }
        public int Amount { get; protected set; }

        public ThemeWheelDrawConfig()
        {
            m_HasBonus = false;
        }
    }

    /// <summary>
    /// A wheel theme's rewards, loaded through ThemesConfig.GetCategory3.
    /// </summary>
    public class ThemeWheelDrawConfigCategory : ACategory<ThemeWheelDrawConfig>
    {
        /// <summary>
        /// The rewards of the stage that serves the order-th draw of a cycle (the first stage for
        /// 0, the last past every MaxOrder).
        /// </summary>
        public List<ThemeWheelDrawConfig> GetPool(int group, int order)
        {
            List<ThemeWheelDrawConfig> rows = dict.Values.Where(c => c.Group == group).OrderBy(c => c.Pool).ToList();
            if (rows.Count == 0)
            {
                return rows;
            }
            int pool = (rows.FirstOrDefault(c => c.MaxOrder >= order) ?? rows[rows.Count - 1]).Pool;
            return rows.Where(c => c.Pool == pool).OrderBy(c => c.Index).ToList();
        }

        public ThemeWheelDrawConfig GetPoolReward(int group, int index, int order)
        {
            return GetPool(group, order).FirstOrDefault(c => c.Index == index);
        }

        public List<ThemeWheelDrawConfig> GetBigRewards(int group)
        {
            return dict.Values.Where(c => c.Group == group && c.IsBigReward).OrderBy(c => c.Pool).ToList();
        }

        public override System.Type ConfigType => typeof(ThemeWheelDrawConfig);
        public override string ConfigFile => "Theme/ThemeWheelDrawConfig";
    }
}

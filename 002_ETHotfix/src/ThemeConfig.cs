using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A row of a theme's own table. For a wheel theme a row of Index 0 ties a wheel group
    /// (WheelGroup) to its pity (Cond, draws) and its big-prize limit (Cond2).
    /// </summary>
    public class ThemeConfig : IConfig
    {
        public int WheelGroup { get; protected set; }
        public int Index { get; protected set; }
        public int Cond { get; protected set; }
        public int Cond2 { get; protected set; }

        public ThemeConfig()
        {
            m_HasBonus = false;
        }
    }

    /// <summary>
    /// A theme's own table, loaded through ThemesConfig.GetCategory2/3.
    /// </summary>
    public class ThemeConfigCategory : ACategory<ThemeConfig>
    {
        public ThemeConfig GetConfig(int wheelGroup, int index)
        {
            foreach (ThemeConfig config in dict.Values)
            {
                if (config.WheelGroup == wheelGroup && config.Index == index)
                {
                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// The rows of the index, by wheel group.
        /// </summary>
        public Dictionary<int, ThemeConfig> GetConfigs(int index)
        {
            var result = new Dictionary<int, ThemeConfig>();
            foreach (ThemeConfig config in dict.Values)
            {
                if (config.Index == index)
                {
                    result.TryAdd(config.WheelGroup, config);
                }
            }
            return result;
        }

        public override System.Type ConfigType => typeof(ThemeConfig);
        public override string ConfigFile => "Theme/ThemeConfig";
    }
}

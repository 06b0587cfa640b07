using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A row of a theme's own table; its Id is its number (No) in the theme. For a wheel theme a
    /// row of Index 0 ties a wheel group (WheelGroup) to its pity (Cond, draws) and its big-prize
    /// limit (Cond2). The other columns serve the theme kinds that read them: a shop row's Price
    /// (item, count) and Limit, a custom gift's choices per slot (Custom) and its Group, a stage's
    /// Enemy units at Level and the day it opens (Cond), an assignment seat's Output an hour, a
    /// draw row's Weight and Score, a rank reward row's last rank (Cond). Its reward is Bonus.
    /// </summary>
    public class ThemeConfig : IConfig
    {
        public int WheelGroup { get; protected set; }
        public int Index { get; protected set; }
        public int Cond { get; protected set; }
        public int Cond2 { get; protected set; }
        public string Name { get; protected set; }
        public int[][] Custom { get; protected set; }
        public int Group { get; protected set; }
        public int[] Enemy { get; protected set; }
        public int Level { get; protected set; }
        public int Output { get; protected set; }
        public int[] Price { get; protected set; }
        public int Limit { get; protected set; }
        public int Weight { get; protected set; }
        public int Score { get; protected set; }

        /// <summary>
        /// The chips of the chosen hero that a hero boost gift gives.
        /// </summary>
        public int Piece { get; protected set; }

        public int No => this.Id;
    }

    /// <summary>
    /// A theme's own table, loaded through ThemesConfig.GetCategory2/3. A row's "Class" column
    /// names the row class of its kind (SpringExchangeConfig, ThemePresentConfig).
    /// </summary>
    public class ThemeConfigCategory : ACategory<ThemeConfig>
    {
        public ThemeConfig GetConfig(int no)
        {
            return this.Get(no);
        }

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

        protected override ThemeConfig NewRow(DData row)
        {
            string name = row.QueryString("Class");
            return name == null ? new ThemeConfig() : (ThemeConfig)System.Activator.CreateInstance(System.Type.GetType("ETHotfix." + name, true));
        }

        public override System.Type ConfigType => typeof(ThemeConfig);
        public override string ConfigFile => "Theme/ThemeConfig";
    }
}

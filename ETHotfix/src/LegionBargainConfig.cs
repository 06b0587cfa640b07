using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A gift the legion merchant may sell: from legion Level on, drawn by Weight, at Price.
    /// </summary>
    public class LegionBargainConfig : IConfig
    {
        public int Level { get; protected set; }
        public int Weight { get; protected set; }
        public int Price { get; protected set; }

        public LegionBargainConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class LegionBargainConfigCategory : ACategory<LegionBargainConfig>
    {
        public static LegionBargainConfigCategory Instance;

        /// <summary>
        /// The gifts a legion of the level may sell, id to weight.
        /// </summary>
        public Dictionary<int, int> GetKeysByLevel(int level)
        {
            var keys = new Dictionary<int, int>();
            foreach (LegionBargainConfig config in Values)
            {
                if (config.Level <= level)
                {
                    keys.Add(config.Id, config.Weight);
                }
            }
            return keys;
        }

        public override string ConfigFile => "LegionBargainConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A packet of a red-packet rain of type Type: caught by Weight, it gives its first reward.
    /// </summary>
    public class RedPacketRainConfig : IConfig
    {
        public int Type { get; protected set; }
        public int Weight { get; protected set; }

        public BonusInfo GetFirstBonus()
        {
            List<BonusInfo> bonus = this.GetBonusInfos();
            return bonus != null && bonus.Count > 0 ? bonus[0] : null;
        }
    }

    [Config]
    public class RedPacketRainConfigCategory : ACategory<RedPacketRainConfig>
    {
        public static RedPacketRainConfigCategory Instance;

        private Dictionary<int, List<RedPacketRainConfig>> m_Types;

        private Dictionary<int, int[]> m_Weights;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Types = dict.Values.OrderBy(c => c.Id).GroupBy(c => c.Type).ToDictionary(g => g.Key, g => g.ToList());
            m_Weights = m_Types.ToDictionary(p => p.Key, p => p.Value.Select(c => c.Weight).ToArray());
        }

        /// <summary>
        /// The packets of a rain type, in Id order; null when it has none.
        /// </summary>
        public List<RedPacketRainConfig> GetConfigs(int type)
        {
            return m_Types.GetValue(type);
        }

        /// <summary>
        /// Their weights, in the same order.
        /// </summary>
        public int[] GetWeight(int type)
        {
            return m_Weights.GetValue(type);
        }

        public override System.Type ConfigType => typeof(RedPacketRainConfig);
        public override string ConfigFile => "Theme/RedPacketRainConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

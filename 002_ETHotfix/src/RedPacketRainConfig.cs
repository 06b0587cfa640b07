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

        /// <summary>
        /// The packets of a rain type, in Id order; null when it has none.
        /// </summary>
        public List<RedPacketRainConfig> GetConfigs(int type)
        {
            List<RedPacketRainConfig> list = dict.Values.Where(c => c.Type == type).OrderBy(c => c.Id).ToList();
            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Their weights, in the same order.
        /// </summary>
        public int[] GetWeight(int type)
        {
            return this.GetConfigs(type)?.Select(c => c.Weight).ToArray();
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

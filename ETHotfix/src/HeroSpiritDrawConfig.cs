using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// One tier of a hero-spirit box: its weight (Prop) and the items it gives. Key is the box's
    /// config key (1320 is box 1).
    /// </summary>
    public class HeroSpiritDrawConfig : IConfig
    {
        public int Key { get; protected set; }
        public int Box { get; protected set; }
        public int Tier { get; protected set; }
        public int Prop { get; protected set; }
        public int[] Items { get; protected set; }

        public HeroSpiritDrawConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class HeroSpiritDrawConfigCategory : ACategory<HeroSpiritDrawConfig>
    {
        public static HeroSpiritDrawConfigCategory Instance;

        /// <summary>
        /// The tier weights of the box with the config key, tier 1 first.
        /// </summary>
        public int[] GetBoxProp(int key)
        {
            return dict.Values.Where(c => c.Key == key).OrderBy(c => c.Tier).Select(c => c.Prop).ToArray();
        }

        public int[] GetBoxPropByBox(int box)
        {
            return dict.Values.Where(c => c.Box == box).OrderBy(c => c.Tier).Select(c => c.Prop).ToArray();
        }

        public List<int> GetItemList(int box, int tier)
        {
            return dict.Values.FirstOrDefault(c => c.Box == box && c.Tier == tier)?.Items.ToList();
        }

        public override System.Type ConfigType => typeof(HeroSpiritDrawConfig);
        public override string ConfigFile => "Draw/HeroSpiritDrawConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

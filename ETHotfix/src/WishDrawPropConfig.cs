using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// An entry of a wish pool (Theme, Hero = the wish). Index is its place in the pool, 0 for the
    /// wish itself; Weight is out of 10000 and Prop the same as a fraction. An entry with a
    /// Threshold ramps up to its weight over that many draws.
    /// </summary>
    public class WishDrawPropConfig : IConfig
    {
        public int Theme { get; protected set; }
        public int Hero { get; protected set; }
        public int Index { get; protected set; }
        public int ItemId { get; protected set; }
        public int Num { get; protected set; }
        public int Weight { get; protected set; }
        public float Prop { get; protected set; }
        public int Threshold { get; protected set; }
        public int HeroThreshold { get; protected set; }
        public bool IsBroadcast { get; protected set; }
        public bool IsTenGuard { get; protected set; }

        /// <summary>
        /// The entry comes for sure by this many draws in all, the first time (0: no such guarantee).
        /// </summary>
        public int ItemFirstGuardTimes { get; protected set; }

        /// <summary>
        /// The entry is a box (ItemId a BoxConfig), opened at once.
        /// </summary>
        public bool IsRandom { get; protected set; }

        public WishDrawPropConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class WishDrawPropConfigCategory : ACategory<WishDrawPropConfig>
    {
        public static WishDrawPropConfigCategory Instance;

        private Dictionary<(int, int), List<WishDrawPropConfig>> m_Pools;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Pools = dict.Values.GroupBy(c => (c.Theme, c.Hero)).ToDictionary(g => g.Key, g => g.OrderBy(c => c.Index).ToList());
        }

        /// <summary>
        /// The pool of a wish in a theme, in Index order, or null. Its entries are the same for any
        /// heroTimes.
        /// </summary>
        public List<WishDrawPropConfig> GetPool(int themeId, int wish, int heroTimes = 0)
        {
            return m_Pools.GetValue((themeId, wish));
        }

        public override System.Type ConfigType => typeof(WishDrawPropConfig);
        public override string ConfigFile => "Theme/WishDrawPropConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

/*
 * Lists which units each hero boost gift theme offers. Exists answers whether a theme offers a
 * given unit by scanning every row.
 */
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A hero a hero boost gift theme offers.
    /// </summary>
    public class HeroBoostGiftUnitConfig : IConfig
    {
        public int Theme { get; protected set; }
        public int Unit { get; protected set; }

        public HeroBoostGiftUnitConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class HeroBoostGiftUnitConfigCategory : ACategory<HeroBoostGiftUnitConfig>
    {
        public static HeroBoostGiftUnitConfigCategory Instance;

        public bool Exists(int themeId, int unit)
        {
            // This is a linear scan of all rows on every call, and it returns false when no single
            // row matches both the theme and the unit.
            return dict.Values.Any(c => c.Theme == themeId && c.Unit == unit);
        }

        public override System.Type ConfigType => typeof(HeroBoostGiftUnitConfig);
        public override string ConfigFile => "Theme/HeroBoostGiftUnitConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

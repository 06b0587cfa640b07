/*
 * Describes the wish rows of a theme, each naming a hero and its GuradTimes, and the category that
 * looks them up. Both lookups scan every loaded row in the dictionary's enumeration order and
 * return the first match, or null when nothing matches.
 */
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A wish of a theme: the hero and its pity (GuradTimes draws).
    /// </summary>
    public class WishDrawHeroConfig : IConfig
    {
        public int Theme { get; protected set; }
        public int Hero { get; protected set; }
        public int GuradTimes { get; protected set; }

        public WishDrawHeroConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class WishDrawHeroConfigCategory : ACategory<WishDrawHeroConfig>
    {
        public static WishDrawHeroConfigCategory Instance;

        public WishDrawHeroConfig GetConfig(int themeId, int wish)
        {
            return dict.Values.FirstOrDefault(c => c.Theme == themeId && c.Hero == wish);
        }

        public WishDrawHeroConfig GetFirst(int themeId)
        {
            // Any wish of the theme will do here. When a theme has several rows, which one comes
            // first follows dict's enumeration order.
            return dict.Values.FirstOrDefault(c => c.Theme == themeId);
        }

        public override System.Type ConfigType => typeof(WishDrawHeroConfig);
        public override string ConfigFile => "Theme/WishDrawHeroConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

/*
 * Describes one favour-group row, holding the hero ids of its group in HeroList, and the category
 * that loads these rows from Theme/ThemeHeroFavorConfig. Once initialization ends, the category
 * makes itself reachable through the static Instance.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A favour group (ThemesConfig.GroupId): the heroes a favour or hero-grade theme offers.
    /// </summary>
    public class ThemeHeroFavorConfig : IConfig
    {
        public int[] HeroList { get; protected set; }

        public ThemeHeroFavorConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ThemeHeroFavorConfigCategory : ACategory<ThemeHeroFavorConfig>
    {
        public static ThemeHeroFavorConfigCategory Instance;

        public override System.Type ConfigType => typeof(ThemeHeroFavorConfig);
        public override string ConfigFile => "Theme/ThemeHeroFavorConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

/*
 * Loads the ThemesConfig table from Theme/ThemesConfig and makes the loaded category reachable
 * through the static Instance once EndInit has run.
 */
namespace ETHotfix
{
    [ETModel.Config]
    public class ThemesConfigCategory : ETModel.ACategory<ThemesConfig>
    {
        public static ThemesConfigCategory Instance;

        public override System.Type ConfigType => typeof(ThemesConfig);
        public override string ConfigFile => "Theme/ThemesConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

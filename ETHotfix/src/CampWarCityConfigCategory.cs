/*
 * Registers the camp war city table, loaded from CampWar/CampWarCityConfig, and exposes the loaded
 * category through the static Instance after EndInit.
 */
namespace ETHotfix
{
    [ETModel.Config]
    public class CampWarCityConfigCategory : ETModel.ACategory<CampWarCityConfig>
    {
        public static CampWarCityConfigCategory Instance;

        public override System.Type ConfigType => typeof(CampWarCityConfig);
        public override string ConfigFile => "CampWar/CampWarCityConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

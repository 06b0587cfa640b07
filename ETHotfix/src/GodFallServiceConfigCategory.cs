namespace ETHotfix
{
    /// <summary>
    /// Rows in ascending order of cross server range, as AreaGodFallConfig.GetService walks them.
    /// </summary>
    [ETModel.Config]
    public class GodFallServiceConfigCategory : ETModel.ACategory<GodFallServiceConfig>
    {
        public static GodFallServiceConfigCategory Instance;

        public override System.Type ConfigType => typeof(GodFallServiceConfig);
        public override string ConfigFile => "GodFallServiceConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

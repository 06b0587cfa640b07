using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Rewards given to the whole server, a row each.
    /// </summary>
    [Config]
    public class AServerBonusConfigCategory : ACategory<AServerBonusConfig>
    {
        public static AServerBonusConfigCategory Instance;

        public override System.Type ConfigType => typeof(AServerBonusConfig);
        public override string ConfigFile => "AServerBonusConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

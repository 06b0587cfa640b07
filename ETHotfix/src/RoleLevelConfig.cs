using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A role level (Id) and the experience its next level needs.
    /// </summary>
    public class RoleLevelConfig : IConfig
    {
        public long Exp { get; protected set; }

        public RoleLevelConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class RoleLevelConfigCategory : ACategory<RoleLevelConfig>
    {
        public static RoleLevelConfigCategory Instance;

        public override string ConfigFile => "RoleLevelConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A feature (Id, an UnlockType) and the role level that opens it.
    /// </summary>
    public class UnlockConfig : IConfig
    {
        public int Level { get; protected set; }

        public UnlockConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class UnlockConfigCategory : ACategory<UnlockConfig>
    {
        public static UnlockConfigCategory Instance;

        public override string ConfigFile => "UnlockConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A burden a boss-rise battle can take (bit Id of the burdens chosen): it raises the score
    /// by Score (a share of the damage).
    /// </summary>
    public class BossRiseBattleBurdenConfig : IConfig
    {
        public float Score { get; protected set; }

        public BossRiseBattleBurdenConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class BossRiseBattleBurdenConfigCategory : ACategory<BossRiseBattleBurdenConfig>
    {
        public static BossRiseBattleBurdenConfigCategory Instance;

        public override System.Type ConfigType => typeof(BossRiseBattleBurdenConfig);
        public override string ConfigFile => "Theme/BossRiseBattleBurdenConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

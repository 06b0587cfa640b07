using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A rank type (Id): whether its boards rank a whole zone (the servers of a cross-server
    /// group together) rather than one server.
    /// </summary>
    public class RankConfig : IConfig
    {
        public bool IsZone { get; protected set; }

        public RankConfig()
        {
            m_HasBonus = false;
        }

        public static bool IsZoneRank(int rankType)
        {
            return RankConfigCategory.Instance.Get(rankType)?.IsZone == true;
        }
    }

    [Config]
    public class RankConfigCategory : ACategory<RankConfig>
    {
        public static RankConfigCategory Instance;

        public override string ConfigFile => "RankConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

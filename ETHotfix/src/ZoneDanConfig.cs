using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A cross-server dan (Id, 1 the lowest): the score it takes, and for the top dans the zone
    /// rank it takes too (Rank, 0 for none); the rewards for reaching it (ReachIds and ReachNums,
    /// item and count by index).
    /// </summary>
    public class ZoneDanConfig : IConfig
    {
        public int Score { get; protected set; }
        public int Rank { get; protected set; }
        public int[] ReachIds { get; protected set; }
        public int[] ReachNums { get; protected set; }

        public ZoneDanConfig()
        {
            m_HasBonus = false;
        }

        /// <summary>
        /// The key of the running dan season: the start of the week on the game clock.
        /// </summary>
        public static long GetTimeVersion()
        {
            return DateMgr.Game.GetWeekStartTime();
        }
    }

    [Config]
    public class ZoneDanConfigCategory : ACategory<ZoneDanConfig>
    {
        public static ZoneDanConfigCategory Instance;

        public override string ConfigFile => "CastlePeak/ZoneDanConfig";

        /// <summary>
        /// The highest dan that the score, and the zone rank (0 when unranked), reach.
        /// </summary>
        public int GetRank(int score, int zoneRank)
        {
            int dan = 0;
            foreach (ZoneDanConfig config in this.Values.OrderBy(c => c.Id))
            {
                if (score >= config.Score && (config.Rank == 0 || (zoneRank > 0 && zoneRank <= config.Rank)))
                {
                    dan = config.Id;
                }
            }
            return dan;
        }

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class ZoneThemeComponentSystem
    {
        /// <summary>
        /// The most members a settlement reads from a board.
        /// </summary>
        public const int MaxRank = 1000;

        /// <summary>
        /// Settles a theme's zone rank for one dist: its members on the theme's board of the rank
        /// date (the board's period) with a score of at least threshold, at their zone ranks, to
        /// be rewarded at bonusTime.
        /// </summary>
        public static async ETTask BalanceRank(this ZoneThemeComponent self, int dist, int themeId, long rankDate, long bonusTime, int threshold)
        {
            int rankType = ThemesConfigCategory.Instance.Get(themeId).RankType;
            var members = new List<DData>();
            foreach (RankMember member in await Api.Rank.QueryRangeAsync(rankType, themeId, rankDate, 1, MaxRank))
            {
                if (member.Dist == dist && member.Score >= threshold)
                {
                    members.Add(new DData("guid", member.Guid, "rank", member.Rank, "score", member.Score));
                }
            }
            self.Balances[$"{dist}:{themeId}:{rankDate}"] = new DData("bonusTime", bonusTime, "threshold", threshold, "members", members);
        }
    }
}

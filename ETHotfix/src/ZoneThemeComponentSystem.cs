using System.Collections.Generic;
using System.Linq;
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
        /// be rewarded at bonusTime (on the game clock): each is mailed its rank's reward then, once,
        /// unless the settlement was made again since.
        /// </summary>
        public static async ETTask BalanceRank(this ZoneThemeComponent self, int dist, int themeId, long rankDate, long bonusTime, int threshold)
        {
            ThemesConfig config = ThemesConfigCategory.Instance.Get(themeId);
            int rankType = config.RankType;
            var members = new List<DData>();
            foreach (RankMember member in await Api.Rank.QueryRangeAsync(rankType, themeId, rankDate, 1, MaxRank))
            {
                if (member.Dist == dist && member.Score >= threshold)
                {
                    members.Add(new DData("guid", member.Guid, "rank", member.Rank, "score", member.Score));
                }
            }
            string key = $"{dist}:{themeId}:{rankDate}";
            DData balance = new DData("bonusTime", bonusTime, "threshold", threshold, "members", members);
            self.Balances[key] = balance;
            ChainTimer.Create("ThemeRank").SetTime(bonusTime).AddNode(0, 1)
                .SetHandler(_ =>
                {
                    if (self.Balances[key] == balance)
                    {
                        Reward(config, members);
                    }
                }).Start();
        }

        /// <summary>
        /// Mails each member the reward of its rank: the first row of the theme's table
        /// (Category2) whose last rank (Cond) it is within.
        /// </summary>
        private static void Reward(ThemesConfig config, List<DData> members)
        {
            foreach (DData member in members)
            {
                int rank = member.QueryInt("rank");
                ThemeConfig row = config.GetCategory2<ThemeConfigCategory>().Values.FirstOrDefault(r => rank <= r.Cond);
                if (row != null)
                {
                    Mail.Personal.Create(Mail.Localize("Mail_ThemeRankTitle"), Mail.Localize("Mail_ThemeRankContent"), config.Name, rank)
                        .SetAttach(row.GetBonusInfos().ToArray(), config.Name)
                        .Post(member.QueryString("guid"));
                }
            }
        }
    }
}

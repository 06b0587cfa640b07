using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A role's cross-server dan data: the score it last saw, its best dan, today's battles and
    /// rewards, and the reach rewards it has taken.
    /// </summary>
    public class ZoneDanInfo
    {
        public const int FreeBattleTimes = 5;
        public const int BuyBattleDiamond = 20;

        public long LastViewTime;
        public int LastViewScore;
        public int MaxRankId;
        public int WinCount;
        public int HornWinTimes;
        public int BattleCount;

        public HashSet<int> Worships = new HashSet<int>();
        public HashSet<int> DailyRewards = new HashSet<int>();
        public HashSet<int> RankRewards = new HashSet<int>();

        /// <summary>
        /// The day (its start time) that the daily counts are of.
        /// </summary>
        public int Day;

        /// <summary>
        /// The diamonds the next battle costs: none while today's free battles last.
        /// </summary>
        public int GetBuyBattleNumDiamond()
        {
            return this.BattleCount < FreeBattleTimes ? 0 : BuyBattleDiamond;
        }

        public bool IsWorship(int type)
        {
            return this.Worships.Contains(type);
        }

        public void SetWorship(int type)
        {
            this.Worships.Add(type);
        }

        public bool IsDailyReward(int id)
        {
            return this.DailyRewards.Contains(id);
        }

        public void SetDailyReward(int id)
        {
            this.DailyRewards.Add(id);
        }

        /// <summary>
        /// The lowest dan up to maxId whose reach reward is not taken; maxId + 1 when all are.
        /// </summary>
        public int FirstUnRankReward(int maxId)
        {
            for (int id = 1; id <= maxId; id++)
            {
                if (!this.RankRewards.Contains(id))
                {
                    return id;
                }
            }
            return maxId + 1;
        }

        public void SetRankReward(int id)
        {
            this.RankRewards.Add(id);
        }

        public void ResetDaily(int day)
        {
            if (this.Day != day)
            {
                this.Day = day;
                this.WinCount = 0;
                this.BattleCount = 0;
                this.Worships.Clear();
                this.DailyRewards.Clear();
            }
        }
    }
}

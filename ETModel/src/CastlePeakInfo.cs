using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A role's Castle Peak data: its ladder slot as last synced, today's attempts, and its place
    /// in the god region.
    /// </summary>
    public class CastlePeakInfo : IRoleObject
    {
        public const int MaxFreeBattleTimes = 5;
        public const int GodFreeBattleTimes = 3;
        public const int GodBattleDiamond = 50;

        /// <summary>
        /// Per cent of god-region rewards added for each VIP level.
        /// </summary>
        public const int VipAdditionPerLevel = 5;

        [JsonIgnore]
        private Role domain;

        Role IRoleObject.Domain { get => this.domain; set => this.domain = value; }

        public int Region = CastlePeakRegion.First;
        public int Score;

        /// <summary>
        /// Today's lost ladder battles (wins are free).
        /// </summary>
        public int BattleCount;

        public int GodRank;
        public int GodCookie;
        public int GodHost;
        public int MaxGodScore;
        public int GodBattleCount;
        public int GodBuyBattle;

        /// <summary>
        /// The day (its start time) that the daily counts are of.
        /// </summary>
        public int Day;

        public void SetScore(int region, int score)
        {
            this.Region = region;
            this.Score = score;
        }

        public int GetMaxFreeBattleTimes()
        {
            return MaxFreeBattleTimes;
        }

        /// <summary>
        /// The god region takes roles that reached the last ladder region, or hold a god rank.
        /// </summary>
        public bool CheckGodQualification()
        {
            return this.Region >= CastlePeakRegion.Last || this.GodRank > 0;
        }

        public int GetGodFreeBattle()
        {
            return GodFreeBattleTimes;
        }

        public int GetGodBattleDiamond()
        {
            return GodBattleDiamond;
        }

        public int GetVipAddition()
        {
            return this.domain.Figure.Vip * VipAdditionPerLevel;
        }

        public void ResetDaily(int day)
        {
            if (this.Day != day)
            {
                this.Day = day;
                this.BattleCount = 0;
                this.GodBattleCount = 0;
                this.GodBuyBattle = 0;
            }
        }
    }
}

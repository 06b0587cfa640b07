using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A role's theme (activity): its ThemesConfig id, its open time on the game clock, the
    /// progress values its rules keep, and the rewards it has paid.
    /// </summary>
    public class Theme
    {
        public int ID { get; set; }

        /// <summary>
        /// Unix seconds on the game clock; EndTime 0 means it does not end.
        /// </summary>
        public long StartTime { get; set; }
        public long EndTime { get; set; }

        public int ProgValue { get; set; }
        public int ProgValue2 { get; set; }
        public int ProgValue3 { get; set; }
        public bool NewFlag { get; set; }
        public HashSet<int> Bonused { get; set; } = new HashSet<int>();

        /// <summary>
        /// The times each row of the theme's shop was bought.
        /// </summary>
        public Dictionary<int, int> ShopTimes { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// The day (its start on the game clock) that the theme's counts of the day count.
        /// </summary>
        public int Day { get; set; }

        /// <summary>
        /// Starts the counts of the day afresh when day is another day than they count.
        /// </summary>
        public void ResetDaily(int day)
        {
            if (this.Day != day)
            {
                this.Day = day;
                this.ClearDaily();
            }
        }

        protected virtual void ClearDaily()
        {
        }

        public bool IsExpired()
        {
            return this.EndTime > 0 && DateMgr.Game.Now >= this.EndTime;
        }

        public bool IsOpening()
        {
            return DateMgr.Game.Now >= this.StartTime && !this.IsExpired();
        }

        /// <summary>
        /// Whole days since the theme started (0 on its first day).
        /// </summary>
        public int GetDays()
        {
            return (DateMgr.Game.GetDayStartTime() - DateMgr.Game.GetDayStartTime(this.StartTime)) / 86400;
        }

        public bool IsBonused(int no)
        {
            return this.Bonused.Contains(no);
        }

        public void SetBonused(int no, bool bonused = true)
        {
            if (bonused)
            {
                this.Bonused.Add(no);
            }
            else
            {
                this.Bonused.Remove(no);
            }
        }
    }
}

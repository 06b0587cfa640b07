using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A role's task records by task type (counts and bests), and today's daily task progress.
    /// </summary>
    public class RoleTask
    {
        public Dictionary<int, long> Records = new Dictionary<int, long>();
        public Dictionary<int, int> DailyProgs = new Dictionary<int, int>();

        /// <summary>
        /// The day (its start time) that DailyProgs count.
        /// </summary>
        public int Day;

        public long GetRecord(int type)
        {
            return this.Records.TryGetValue(type, out long value) ? value : 0;
        }

        public int GetDailyProg(int type)
        {
            return this.DailyProgs.TryGetValue(type, out int value) ? value : 0;
        }

        public void ResetDaily(int day)
        {
            if (this.Day != day)
            {
                this.Day = day;
                this.DailyProgs.Clear();
            }
        }
    }
}

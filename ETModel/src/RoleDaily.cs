using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A role's counts of one day; reading it on a later day finds it empty.
    /// </summary>
    public class RoleDaily
    {
        public int Day;
        private DData redPacketDailyHistory;
        private int redPacketDailyTimes;
        private Dictionary<int, int> records = new Dictionary<int, int>();

        /// <summary>
        /// The red packets sent today: send time to packet config id.
        /// </summary>
        public DData RedPacketDailyHistory
        {
            get => this.Today().redPacketDailyHistory;
            set => this.Today().redPacketDailyHistory = value;
        }

        /// <summary>
        /// The red packets grabbed today.
        /// </summary>
        public int RedPacketDailyTimes
        {
            get => this.Today().redPacketDailyTimes;
            set => this.Today().redPacketDailyTimes = value;
        }

        /// <summary>
        /// Today's counts by kind.
        /// </summary>
        public Dictionary<int, int> Records
        {
            get => this.Today().records;
            set => this.Today().records = value ?? new Dictionary<int, int>();
        }

        private RoleDaily Today()
        {
            int today = DateMgr.Game.GetDayStartTime();
            if (this.Day != today)
            {
                this.Day = today;
                this.redPacketDailyHistory = null;
                this.redPacketDailyTimes = 0;
                this.records = new Dictionary<int, int>();
            }
            return this;
        }
    }
}

using System.Collections.Generic;

namespace ETModel
{
    public class RoleProfile
    {
        public string Name;
    }

    public class DrawInfo
    {
        /// <summary>
        /// Box prizes on cooldown: record id to the opens left before it can come again.
        /// </summary>
        public DData BoxRandomRecord = new DData();

        /// <summary>
        /// Draws since the diamond prize last came; at DiamondGuardTimes the next draw gives it.
        /// </summary>
        public int DiamondTotalTimes;

        public const int DiamondGuardTimes = 200;

        public void AddDiamondTotalTimes()
        {
            this.DiamondTotalTimes++;
        }

        public bool CheckDiamondGuard()
        {
            return this.DiamondTotalTimes >= DiamondGuardTimes;
        }

        public void ResetDiamondGuardTimes()
        {
            this.DiamondTotalTimes = 0;
        }
    }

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

    /// <summary>
    /// Items held: item id to count.
    /// </summary>
    public class Bag
    {
        public Dictionary<int, long> Items = new Dictionary<int, long>();
    }

    /// <summary>
    /// The heroes (unit config ids) a role holds, and how many it may hold.
    /// </summary>
    public class UnitContainer
    {
        public List<int> Heroes = new List<int>();
        public int HeroBagLimit = 200;

        public int GetHerosCount()
        {
            return this.Heroes.Count;
        }
    }
}

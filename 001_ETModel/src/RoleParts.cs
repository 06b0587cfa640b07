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

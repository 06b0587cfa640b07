using System.Collections.Generic;

namespace ETModel
{
    public class RoleProfile
    {
        public string Name;

        /// <summary>
        /// Where the client last logged in from: its IP, and its address (IP and port).
        /// </summary>
        public string Ip;
        public string Address;
    }

    public class DrawInfo
    {
        /// <summary>
        /// Box prizes on cooldown: record id to the opens left before it can come again.
        /// </summary>
        public DData BoxRandomRecord = new DData();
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

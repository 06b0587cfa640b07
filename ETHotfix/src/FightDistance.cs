using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// The units that attack one unit.
    /// </summary>
    public class FightDistance
    {
        public readonly List<long> Attacked = new List<long>();

        public List<long> GetAllAttackedList()
        {
            return this.Attacked;
        }
    }
}

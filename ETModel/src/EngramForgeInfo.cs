using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The chips (engrams) installed in each team's scheme: by team type, slots 1 to 4 each with
    /// a main chip and an attached child chip (instance ids, 0 for none), as
    /// [main1, child1, main2, child2, ...].
    /// </summary>
    public class EngramForgeInfo
    {
        public Dictionary<int, long[]> Slots = new Dictionary<int, long[]>();
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The cross-server destiny arena cup (铁域模拟战): its season, and its members (guid to
    /// group) with the groups that list them.
    /// </summary>
    public class ZoneDestinyArenaCupComponent : SingleComponent<ZoneDestinyArenaCupComponent>
    {
        public int Season;
        public Dictionary<string, int> Members = new Dictionary<string, int>();
        public Dictionary<int, List<string>> Groups = new Dictionary<int, List<string>>();
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The last merge of this server's zone: the cross server and the dists it joined.
    /// </summary>
    public class ZoneMergeComponent : SingleComponent<ZoneMergeComponent>
    {
        public int CrossServerId;
        public List<int> Dists = new List<int>();
        public long MergeTime;
    }
}

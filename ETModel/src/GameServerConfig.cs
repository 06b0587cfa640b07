using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A game server (dist) of the cluster, and the cross servers (zones) it has belonged to.
    /// </summary>
    public class GameServerConfig
    {
        public int DistId;
        public string Name;
        public int AppId;
        public string OpenTime;

        /// <summary>
        /// False when the cluster keeps the dist disabled.
        /// </summary>
        public bool Enable = true;

        /// <summary>
        /// From each time on (yyyy-MM-dd HH:mm:ss), the id of the cross server the dist belongs to.
        /// </summary>
        public Dictionary<string, int> Zones = new Dictionary<string, int>();

        /// <summary>
        /// Whether the dist is merging another server's roles into its own, and that server.
        /// </summary>
        public bool IsMerging;
        public MergedServerConfig MergedServer;

        [JsonIgnore]
        public ClusterConfig Cluster;

        public int GetOpenTime()
        {
            return DateMgr.Local.GetTime(this.OpenTime);
        }

        /// <summary>
        /// The cross server of the dist at the time (before its first zone, the first one).
        /// </summary>
        public CrossServerConfig GetZoneServer(long time)
        {
            var zones = this.Zones.Select(z => (Time: DateMgr.Local.GetTime(z.Key), Id: z.Value)).OrderBy(z => z.Time).ToList();
            if (zones.Count == 0)
            {
                return null;
            }
            int id = zones.LastOrDefault(z => z.Time <= time).Id;
            return this.Cluster.GetCrossServer(id == 0 ? zones[0].Id : id);
        }
    }
}

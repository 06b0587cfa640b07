using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A cross server of the cluster: the zone that groups dists, led by its main dist.
    /// </summary>
    public class CrossServerConfig
    {
        public int Id;
        public int AppId;
        public int MainDist;

        [JsonIgnore]
        public ClusterConfig Cluster;

        [JsonIgnore]
        public GameServerConfig MainDistConfig => this.Cluster.GetGameServer(this.MainDist);

        /// <summary>
        /// The dists in the zone at the time.
        /// </summary>
        public List<GameServerConfig> GetDists(long time)
        {
            return this.Cluster.GameServers.Where(g => g.GetZoneServer(time) == this).ToList();
        }

        /// <summary>
        /// The dist when it is in the zone now, else null.
        /// </summary>
        public GameServerConfig GetDist(int distId)
        {
            GameServerConfig game = this.Cluster.GetGameServer(distId);
            return game?.GetZoneServer(DateMgr.Game.Now) == this ? game : null;
        }
    }
}

/*
 * Loads the cluster layout from a JSON file and links every game and cross server entry back to
 * the cluster that holds it, so a server entry can reach its siblings. Lookups then search the
 * lists by id.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// The cluster settings (Config/Cluster/Cluster.json): its game servers and cross servers.
    /// </summary>
    public class ClusterConfig
    {
        public List<GameServerConfig> GameServers = new List<GameServerConfig>();
        public List<CrossServerConfig> CrossServers = new List<CrossServerConfig>();

        public static ClusterConfig Load(string path)
        {
            var cluster = JsonConvert.DeserializeObject<ClusterConfig>(File.ReadAllText(path));
            cluster.GameServers.ForEach(g => g.Cluster = cluster);
            cluster.CrossServers.ForEach(c => c.Cluster = cluster);
            return cluster;
        }

        public GameServerConfig GetGameServer(int distId)
        {
            // List.Find returns the first server with that DistId, or null when there is none.
            return this.GameServers.Find(g => g.DistId == distId);
        }

        public CrossServerConfig GetCrossServer(int id)
        {
            return this.CrossServers.Find(c => c.Id == id);
        }
    }
}

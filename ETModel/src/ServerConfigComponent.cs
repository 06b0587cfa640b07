using System.Linq;

namespace ETModel
{
    /// <summary>
    /// The cluster settings this server runs in: its own dist and the cross server it belongs to
    /// now (App.GameServerConfig, App.Config.CrossServer), and its zone's newest opening.
    /// </summary>
    public class ServerConfigComponent : SingleComponent<ServerConfigComponent>
    {
        public ClusterConfig Cluster;

        /// <summary>
        /// Reads the cluster settings again.
        /// </summary>
        public void Reload()
        {
            this.Cluster = ClusterConfig.Load(App.Config.Cluster);
            App.Config.GameServer = this.Cluster.GetGameServer(App.DistId);
            App.Config.CrossServer = App.Config.GameServer?.GetZoneServer(DateMgr.Game.Now);
            GameWorld.I.Zone.LastOpenTime = App.Config.CrossServer?.GetDists(DateMgr.Game.Now).Max(d => d.GetOpenTime()) ?? App.OpenTime;
            Log.Info($"cluster settings loaded: {this.Cluster.GameServers.Count} dists, {this.Cluster.CrossServers.Count} cross servers; dist {App.DistId} in cross server {App.Config.CrossServer?.Id}");
        }
    }
}

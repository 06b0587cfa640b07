using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// The settings file of a server (Config/Server.json).
    /// </summary>
    public class AppConfig
    {
        public string Name = "S1";
        public int DistId = 1;
        public string OpenTime = "2026-01-01 00:00:00";
        public Options Options = new Options();

        /// <summary>
        /// The Redis server, host:port.
        /// </summary>
        public string Redis = "127.0.0.1:6379";

        /// <summary>
        /// The analytics collectors and the push service: each section that is present starts its
        /// component.
        /// </summary>
        public AnalyticsConfig DataPlatform;
        public AnalyticsConfig Hive;
        public List<ChatApiConfig> HiveChat = new List<ChatApiConfig>();

        /// <summary>
        /// ZK (Firebase), Hive or None.
        /// </summary>
        public string PushNotification = "None";

        /// <summary>
        /// Port on 127.0.0.1 of the clients' gate, started when the app type includes Gate.
        /// </summary>
        public int Gate = 18080;

        /// <summary>
        /// Port on 127.0.0.1 of the local stand-in for the analytics collectors; 0 starts none.
        /// </summary>
        public int CollectorStandIn;

        /// <summary>
        /// The cluster settings file (its dists and cross servers).
        /// </summary>
        public string Cluster = "../Config/Cluster/Cluster.json";

        /// <summary>
        /// The web admin backend (base URL); on 127.0.0.1 the start runs its stand-in on that port.
        /// </summary>
        public string WebAdmin;

        /// <summary>
        /// The folder that stands in for the object storage ("Cos") that role exports go to.
        /// </summary>
        public string Cos = "../Data/Cos";

        /// <summary>
        /// This dist in the cluster settings, and the cross server it belongs to now.
        /// </summary>
        [JsonIgnore]
        public GameServerConfig GameServer;

        [JsonIgnore]
        public CrossServerConfig CrossServer;
    }

    public class AnalyticsConfig
    {
        public string Url;
        public string AppId;
    }

    public class ChatApiConfig
    {
        public string Url;
        public string AppId;
        public string AppSecret;
    }
}

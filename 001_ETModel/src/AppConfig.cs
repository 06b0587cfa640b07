using System.Collections.Generic;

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
        /// The game server's own settings (a zone merge in progress).
        /// </summary>
        public GameServerConfig GameServer = new GameServerConfig();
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

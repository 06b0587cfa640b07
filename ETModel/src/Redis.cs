using StackExchange.Redis;

namespace ETModel
{
    /// <summary>
    /// The game's Redis stores: USER holds the roles' data, COMMON what the server shares.
    /// </summary>
    public static class Redis
    {
        public static RedisDB USER;
        public static RedisDB COMMON;

        private static ConnectionMultiplexer s_Connection;

        /// <summary>
        /// Connects to the server the settings name (host:port).
        /// </summary>
        public static void Connect(string configuration)
        {
            s_Connection?.Dispose();
            s_Connection = ConnectionMultiplexer.Connect(configuration);
            USER = new RedisDB(s_Connection.GetDatabase(0));
            COMMON = new RedisDB(s_Connection.GetDatabase(1));
        }
    }
}

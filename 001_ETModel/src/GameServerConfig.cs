namespace ETModel
{
    /// <summary>
    /// A game server's settings: whether it is merging another server's roles into its own, and
    /// that server.
    /// </summary>
    public class GameServerConfig
    {
        public bool IsMerging;
        public MergedServerConfig MergedServer;
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// This server's side of the cross-server cup: the cup's weekly timer, the version and
    /// participant counts the zone gave (this cup's and the last), and the cached vote list.
    /// </summary>
    public class CupMatchComponent : SingleComponent<CupMatchComponent>
    {
        public ChainTimer Timer;
        public long Version;
        public int Number;
        public int LastNumber;
        public DData[] VoteList;

        /// <summary>
        /// When VoteList was pulled.
        /// </summary>
        public long VoteCookie;
    }
}

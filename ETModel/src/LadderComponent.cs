namespace ETModel
{
    /// <summary>
    /// The ladder (arena): each member's place and team, kept in the Redis (COMMON) hashes
    /// HASH_KEY (guid to place) and TEAM_HASH_KEY (guid to team), and its rank board (RankType).
    /// </summary>
    public class LadderComponent : SingleComponent<LadderComponent>
    {
        public const int RankType = 9;

        public string HASH_KEY = "ladder:rank";
        public string TEAM_HASH_KEY = "ladder:team";

        /// <summary>
        /// Loaded by Init, null after Unload.
        /// </summary>
        public DData Ranks;
        public DData Teams;
    }
}

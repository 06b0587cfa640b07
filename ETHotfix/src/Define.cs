namespace ETHotfix
{
    /// <summary>
    /// Build switches of the game logic.
    /// </summary>
    public static class Define
    {
        /// <summary>
        /// Battle results carry the team that fought, for the client to check it against its own.
        /// </summary>
        public static bool CheckTeam = true;
    }
}

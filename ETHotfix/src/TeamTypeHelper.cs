namespace ETHotfix
{
    public static class TeamTypeHelper
    {
        /// <summary>
        /// The team type whose chip scheme a team uses: the main team shares the default scheme
        /// (None); every other team has its own.
        /// </summary>
        public static TeamType NormalizeEquipTeamType(this TeamType teamType)
        {
            return teamType == TeamType.Normal ? TeamType.None : teamType;
        }
    }
}

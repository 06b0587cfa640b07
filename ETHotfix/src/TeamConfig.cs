namespace ETHotfix
{
    public static class TeamConfig
    {
        /// <summary>
        /// The team type a team id counts as (RoleTeamConfig), None for an id without a row.
        /// </summary>
        public static TeamType GetTeamType(int id)
        {
            return RoleTeamConfigCategory.Instance.GetConfig(id)?.TeamType ?? TeamType.None;
        }
    }
}

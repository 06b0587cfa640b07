namespace ETHotfix
{
    /// <summary>
    /// A role's teams; a team of a type is the key of Role.Teams.
    /// </summary>
    public enum TeamType
    {
        None = 0,
        Normal = 1,
        CountryPvpDefense = 2,
        ZoneCup = 3,
        BossActivity = 4,
    }
}

namespace ETHotfix
{
    /// <summary>
    /// The kinds of battle; a pending battle of a player is kept per kind.
    /// </summary>
    public enum BattleType
    {
        Normal = 0,
        Explore = 1,
        CastlePeak = 2,
        GodRegion = 3,
        ZoneDan = 4,
        TohnoTower = 5,
        BossRise = 6,
        BossRelay = 7,
    }
}

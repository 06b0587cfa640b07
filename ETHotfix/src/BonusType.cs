namespace ETHotfix
{
    /// <summary>
    /// Rewards that are items of the bag, by their item id.
    /// </summary>
    public enum BonusType
    {
        RoleExp = 1003,
        CupVoteCoin = 1030,
        GodStone = 1031,
        ZoneDanWorship = 1032,
    }
}

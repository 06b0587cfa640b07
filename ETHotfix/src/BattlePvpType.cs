namespace ETHotfix
{
    /// <summary>
    /// Whether a PvP battle is against a role of this server or of the zone.
    /// </summary>
    public enum BattlePvpType
    {
        Local = 1,
        Cross = 2,
    }
}

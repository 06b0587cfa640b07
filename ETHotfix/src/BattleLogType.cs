namespace ETHotfix
{
    /// <summary>
    /// The kind of a battle in the analytics log.
    /// </summary>
    public enum BattleLogType
    {
        Normal = 1,
    }
}

namespace ETHotfix
{
    /// <summary>
    /// How the server runs a battle: Default only checks it (no report lines), Battle keeps its report.
    /// </summary>
    public enum BattleCheckKind
    {
        Default = 0,
        Battle = 1,
    }
}

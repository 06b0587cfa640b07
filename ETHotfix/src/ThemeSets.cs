namespace ETHotfix
{
    /// <summary>
    /// Theme types (ThemesConfig.ThemeId) that the rules name.
    /// </summary>
    public static class ThemeSets
    {
        public const int BossRiseDragonSt = 70;
        public const int BossBalanceCup = 71;
    }
}

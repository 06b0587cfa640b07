namespace ETHotfix
{
    /// <summary>
    /// What a role's counts count. A count is also the theme type of the counting themes that
    /// Role.AddThemeProg raises.
    /// </summary>
    public static class CountKind
    {
        public const int ThemeAssignGet = 53;
        public const int BossRiseDragonSt = 90;
        public const int BossBalanceCup = 91;
        public const int ThemeTohnoTower_Wipe = 92;
        public const int HalloweenDraw = 93;
    }
}

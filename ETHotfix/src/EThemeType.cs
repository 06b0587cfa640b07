namespace ETHotfix
{
    /// <summary>
    /// Theme types (ThemesConfig.ThemeId) of the mini games.
    /// </summary>
    public enum EThemeType
    {
        JumpMapGame = 80,
        MergeBigWatermelon = 81,
    }
}

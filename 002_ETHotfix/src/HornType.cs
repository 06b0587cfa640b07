namespace ETHotfix
{
    /// <summary>
    /// The broadcast a draw result makes.
    /// </summary>
    public enum HornType
    {
        None = 0,
        DrawPurple = 1,
        ThemeDraw = 101,
        WishDraw = 102,
        WishDrawHero = 106,
    }
}

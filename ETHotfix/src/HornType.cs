namespace ETHotfix
{
    /// <summary>
    /// The server-wide broadcasts (horns): a draw result's, a dan win streak's.
    /// </summary>
    public enum HornType
    {
        None = 0,
        DrawPurple = 1,
        ZoneDanWin = 2,
        ThemeDraw = 101,
        WishDraw = 102,
        WishDrawHero = 106,
    }
}

namespace ETHotfix
{
    /// <summary>
    /// The broadcast a draw result makes.
    /// </summary>
    public enum HornType
    {
        None = 0,
        DrawPurple = 1,
    }
}

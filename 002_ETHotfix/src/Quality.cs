namespace ETHotfix
{
    /// <summary>
    /// A unit's star grade: Green is 2 stars, Orange 5.
    /// </summary>
    public enum Quality
    {
        Green = 0,
        Blue = 1,
        Purple = 2,
        Orange = 3,
    }
}

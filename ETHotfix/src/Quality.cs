namespace ETHotfix
{
    /// <summary>
    /// A unit's star grade: Green is 2 stars, Orange 5. Equips go on to Gold (holy equips).
    /// </summary>
    public enum Quality
    {
        Green = 0,
        Blue = 1,
        Purple = 2,
        Orange = 3,
        Gold = 4,
    }
}

namespace ETHotfix
{
    /// <summary>
    /// Where a unit stands: on the land rows or the air rows.
    /// </summary>
    public enum UnitSite
    {
        Land = 0,
        Air = 1,
    }
}

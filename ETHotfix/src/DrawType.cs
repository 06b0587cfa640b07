namespace ETHotfix
{
    /// <summary>
    /// The kinds of recruitment; the value is the key of the draw weight tables.
    /// </summary>
    public enum DrawType
    {
        None = 0,
        Normal = 1,
        Race = 2,
        Friend = 3,
        Score = 4,
        Theme = 5,
    }
}

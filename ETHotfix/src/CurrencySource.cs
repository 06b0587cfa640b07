namespace ETHotfix
{
    /// <summary>
    /// Where a change of a role's items comes from, as its source string.
    /// </summary>
    public enum CurrencySource
    {
        GM = 1,
    }
}

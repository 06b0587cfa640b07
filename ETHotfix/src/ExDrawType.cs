namespace ETHotfix
{
    /// <summary>
    /// The kind of an orange (5-star) unit. The order of SS..Special follows the orange columns of
    /// the draw weights; All is never drawn and matches every kind.
    /// </summary>
    public enum ExDrawType
    {
        None = 0,
        SS = 1,
        SSS = 2,
        Dimming = 3,
        Special = 4,
        All = 5,
    }
}

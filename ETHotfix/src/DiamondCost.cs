namespace ETHotfix
{
    /// <summary>
    /// Diamond prices.
    /// </summary>
    public static class DiamondCost
    {
        /// <summary>
        /// A Castle Peak battle once the day's free ones are used.
        /// </summary>
        public const int CastlePeakBattle = 20;
    }
}

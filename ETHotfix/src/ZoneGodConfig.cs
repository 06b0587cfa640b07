namespace ETHotfix
{
    /// <summary>
    /// The god region's ranks: 1 (the best) to FirstRank; a rank's score counts down from
    /// FirstRank, as the god region's row of CastlePeakDataConfig does.
    /// </summary>
    public static class ZoneGodConfig
    {
        public const int FirstRank = 10;

        public static int GetRankScore(int rank)
        {
            return rank >= 1 && rank <= FirstRank ? FirstRank - rank + 1 : 0;
        }
    }
}

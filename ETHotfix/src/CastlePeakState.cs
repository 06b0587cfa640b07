namespace ETHotfix
{
    /// <summary>
    /// The ladder's daily states: battles are fought in Normal; DailyBalance closes the day and
    /// settles its ranking.
    /// </summary>
    public static class CastlePeakState
    {
        public const int Normal = 1;
        public const int DailyBalance = 2;

        public static bool InSeason(int state)
        {
            return state == Normal;
        }
    }
}

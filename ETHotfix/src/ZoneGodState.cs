namespace ETHotfix
{
    /// <summary>
    /// The god region's weekly states: battles are fought while Open; Balance closes the season.
    /// </summary>
    public static class ZoneGodState
    {
        public const int Open = 1;
        public const int Balance = 2;

        public static bool InSeason(int state)
        {
            return state == Open;
        }
    }
}

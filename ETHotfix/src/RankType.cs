namespace ETHotfix
{
    /// <summary>
    /// The boards of the rank service.
    /// </summary>
    public static class RankType
    {
        public const int CastlePeak = 4001;
    }
}

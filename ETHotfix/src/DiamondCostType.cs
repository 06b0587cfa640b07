namespace ETHotfix
{
    /// <summary>
    /// What diamonds are spent on (the reason a cost is logged with).
    /// </summary>
    public static class DiamondCostType
    {
        public const string CastlePeak = "CastlePeak";
        public const string GodRegion = "GodRegion";
    }
}

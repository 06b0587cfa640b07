namespace ETHotfix
{
    /// <summary>
    /// Where virtual currencies and rewards come from (the reason a gain is logged with).
    /// </summary>
    public static class VirtualConsumeType
    {
        public const string GodRegion = "GodRegion";
    }
}

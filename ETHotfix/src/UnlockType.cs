namespace ETHotfix
{
    /// <summary>
    /// Features that open at a level (UnlockConfig ids); the cup and dan are 103.
    /// </summary>
    public static class UnlockType
    {
        public const int CastlePeak = 102;
    }
}

namespace ETHotfix
{
    /// <summary>
    /// The kinds of battle reports kept per role (LogRecordComponent).
    /// </summary>
    public static class LogRecordType
    {
        public const string KingCastlePeak = "p18";
    }
}

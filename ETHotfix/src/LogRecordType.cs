namespace ETHotfix
{
    /// <summary>
    /// The kinds of records: the log server's (a charge type such as "p7" for a wish draw; a
    /// zone-server record is shown on every server of the zone, any other on its dist only) and
    /// the battle reports kept per role (LogRecordComponent).
    /// </summary>
    public static class LogRecordType
    {
        public const string KingCastlePeak = "p18";

        private static readonly System.Collections.Generic.HashSet<string> s_ZoneRecords = new System.Collections.Generic.HashSet<string> { "p23", "p24" };

        public static bool IsZoneServerRecord(string type)
        {
            return type != null && s_ZoneRecords.Contains(type);
        }
    }
}

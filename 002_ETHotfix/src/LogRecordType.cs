namespace ETHotfix
{
    /// <summary>
    /// The kinds of the log server's records (a charge type such as "p7" for a wish draw). A
    /// zone-server record is shown on every server of the zone, any other on its dist only.
    /// </summary>
    public static class LogRecordType
    {
        private static readonly System.Collections.Generic.HashSet<string> s_ZoneRecords = new System.Collections.Generic.HashSet<string> { "p23", "p24" };

        public static bool IsZoneServerRecord(string type)
        {
            return type != null && s_ZoneRecords.Contains(type);
        }
    }
}

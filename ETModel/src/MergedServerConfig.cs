namespace ETModel
{
    /// <summary>
    /// A server being merged into this one: its dist and the god season it was last in (the key
    /// of its god data on the zone).
    /// </summary>
    public class MergedServerConfig
    {
        public int DistId;
        public long GodVersion;

        /// <summary>
        /// Whether the merged server worked up to the given god season: its last season lies from
        /// the host season to the current one, so the zone holds its roles' current god data.
        /// </summary>
        public bool EndOfWorking(long hostVersion, long godVersion)
        {
            return this.GodVersion >= hostVersion && this.GodVersion <= godVersion;
        }
    }
}

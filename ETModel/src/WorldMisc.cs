namespace ETModel
{
    /// <summary>
    /// Counts a world keeps about itself.
    /// </summary>
    public class WorldMisc
    {
        /// <summary>
        /// Roles registered on this server.
        /// </summary>
        public int TotalRegister { get; set; }
    }
}

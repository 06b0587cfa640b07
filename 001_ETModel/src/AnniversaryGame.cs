namespace ETModel
{
    /// <summary>
    /// A role's anniversary game theme: the theme's config id and the time it started.
    /// </summary>
    public class AnniversaryGame
    {
        public int ID { get; set; }

        /// <summary>
        /// Unix seconds on the game clock.
        /// </summary>
        public long StartTime { get; set; }
    }
}

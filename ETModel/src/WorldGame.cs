namespace ETModel
{
    /// <summary>
    /// Game settings a world sets for itself instead of the common ones.
    /// </summary>
    public class WorldGame
    {
        /// <summary>
        /// Level thresholds of the area train services, ascending.
        /// </summary>
        public int[] AreaTrainLevel { get; set; }
    }
}

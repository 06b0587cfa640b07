namespace ETModel
{
    /// <summary>
    /// The game world a server runs: its zone, its own game settings (null when it follows the
    /// common ones) and its counts.
    /// </summary>
    public class World
    {
        public WorldZone Zone { get; set; } = new WorldZone();

        public WorldGame Game { get; set; }

        public WorldMisc Misc { get; set; } = new WorldMisc();
    }
}

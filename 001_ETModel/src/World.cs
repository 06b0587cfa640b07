namespace ETModel
{
    /// <summary>
    /// The game world a server runs: its zone, and its own game settings (null when it follows
    /// the common ones).
    /// </summary>
    public class World
    {
        public WorldZone Zone { get; set; } = new WorldZone();

        public WorldGame Game { get; set; }
    }
}

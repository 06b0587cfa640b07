namespace ETModel
{
    /// <summary>
    /// The game world this server runs.
    /// </summary>
    public static class GameWorld
    {
        public static World I = new World();
    }
}

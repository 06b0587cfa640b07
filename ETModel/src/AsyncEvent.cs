namespace ETModel
{
    /// <summary>
    /// The arguments of the async events ([AsyncEvent] handlers are found by their type).
    /// </summary>
    public static class AsyncEvent
    {
        /// <summary>
        /// A role has logged in and entered the world.
        /// </summary>
        public class EnterWorld
        {
            public Role Role;
        }
    }
}

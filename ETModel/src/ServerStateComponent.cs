namespace ETModel
{
    /// <summary>
    /// This server's state (a ServerState); the main loop runs until Stopped.
    /// </summary>
    public class ServerStateComponent : SingleComponent<ServerStateComponent>
    {
        public int State = ServerState.Starting;

        public bool Stopped;

        public int GetState()
        {
            return this.State;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// This server's state: setting it, reloading the server, shutting it down.
    /// </summary>
    public static class ServerStateComponentSystem
    {
        /// <summary>
        /// Sets the state (a ServerState); the Manager's view of this dist follows it.
        /// </summary>
        public static async ETTask SetState(this ServerStateComponent self, int state)
        {
            Log.Info($"server {App.Name} state {ServerState.GetDesc(self.State)} -> {ServerState.GetDesc(state)}");
            self.State = state;
            ManagerServerComponent manager = SingleComponent<ManagerServerComponent>.Instance;
            if (manager != null)
            {
                manager.States[App.DistId] = state;
            }
            await ETTask.CompletedTask;
        }

        /// <summary>
        /// Reads the server's texts, config tables, cluster settings, lists, gift codes and
        /// versions again; meanwhile the state is Reloading, then it is the one before.
        /// </summary>
        public static async ETTask Reload(this ServerStateComponent self)
        {
            int state = self.State;
            await self.SetState(ServerState.Reloading);
            try
            {
                ServerResources.Initialize();
                ConfigComponentHelper.Load(SingleComponent<ConfigComponent>.Instance);
                SingleComponent<ServerConfigComponent>.Instance.Reload();
                SingleComponent<WhiteListComponent>.Instance?.Load();
                SingleComponent<GiftCodeComponent>.Instance?.Load();
                SingleComponent<VersionComponent>.Instance.Load();
            }
            finally
            {
                await self.SetState(state);
            }
        }

        /// <summary>
        /// Ends every session, saves every player, and stops the main loop.
        /// </summary>
        public static async ETTask Shutdown(this ServerStateComponent self)
        {
            await self.SetState(ServerState.Closed);
            foreach (PlayerSession session in new System.Collections.Generic.List<PlayerSession>(SingleComponent<PlayerSessionComponent>.Instance.GetAll()))
            {
                await SingleComponent<LoginComponent>.Instance.Kickout(session.Player.ActorId, null);
            }
            await SingleComponent<PlayerComponent>.Instance.SaveAll();
            self.Stopped = true;
            Log.Info($"server {App.Name} shut down");
        }
    }
}

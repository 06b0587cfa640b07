namespace ETModel
{
    /// <summary>
    /// A role held in this server's memory.
    /// </summary>
    public class Player
    {
        public Role Role;

        /// <summary>
        /// The battles the player has been given and not fought yet, by battle type.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<int, DData> Battles = new System.Collections.Generic.Dictionary<int, DData>();

        /// <summary>
        /// Whether a client is logged in as this player (it has a session).
        /// </summary>
        public bool IsLogined;

        public string Guid => this.Role.Guid;

        public string Name => this.Role.Profile.Name;

        public Player(Role role)
        {
            this.Role = role;
            role.Player = this;
            role.BindParts();
        }

        /// <summary>
        /// Queues an action on the player's role: it runs on the main thread after the current
        /// work, in the order queued.
        /// </summary>
        public void SendAction(System.Action<Role> action)
        {
            MainThreadSynchronizationContext.Instance.Post(() =>
            {
                try
                {
                    action(this.Role);
                }
                catch (System.Exception e)
                {
                    Log.Error($"action on {this.Guid}: {e}");
                }
            });
        }

        /// <summary>
        /// Queues an action on the player's role and resumes when it has run.
        /// </summary>
        public ETTask Run(System.Action<Role> action, string name)
        {
            var task = ETTask.Create();
            MainThreadSynchronizationContext.Instance.Post(() =>
            {
                try
                {
                    action(this.Role);
                }
                catch (System.Exception e)
                {
                    Log.Error($"{name} on {this.Guid}: {e}");
                }
                task.SetResult();
            });
            return task;
        }
    }
}

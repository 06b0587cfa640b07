using System;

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
        /// The client's session, while one is logged in.
        /// </summary>
        public PlayerSession Session;

        private int actions;

        public string Guid => this.Role.Guid;

        public string Name => this.Role.Profile.Name;

        public long ActorId => this.Role.ActorId;

        public bool IsConnected => this.Session != null;

        /// <summary>
        /// An action on the player is running: it is not recycled meanwhile.
        /// </summary>
        public bool IsBusy => this.actions > 0;

        public Player(Role role)
        {
            this.Role = role;
            role.Player = this;
        }

        /// <summary>
        /// Runs the action in the player's queue, after the actions queued before it.
        /// </summary>
        public async ETTask ExecuteAction(Func<Role, ETTask> action, string name = "ExecuteAction")
        {
            using (await CoroutineLockComponent.Instance.Wait(CoroutineLockType.Player, this.Role.Id, name))
            {
                this.actions++;
                try
                {
                    await action(this.Role);
                }
                finally
                {
                    this.actions--;
                }
            }
        }

        public ETTask ExecuteAction(Action<Role> action, string name = "ExecuteAction")
        {
            return this.ExecuteAction(role =>
            {
                action(role);
                return ETTask.CompletedTask;
            }, name);
        }

        /// <summary>
        /// Marks an action on the player as begun; with online, the player must be logged in.
        /// </summary>
        public void BeginAction(bool online)
        {
            if (online && !this.IsConnected)
            {
                throw new InvalidOperationException($"{this.Guid} is not online");
            }
            this.actions++;
        }

        /// <summary>
        /// Ends an action begun with BeginAction and saves the role; an action not only for an
        /// online player then recycles it if it is inactive.
        /// </summary>
        public async ETTask EndAction(bool online)
        {
            this.actions--;
            await PlayerComponent.Instance.Save(this.Role);
            if (!online)
            {
                this.RecycleIfInactive(false);
            }
        }

        /// <summary>
        /// Drops the player from memory (saving it first with save) when no client is logged in
        /// and no action runs.
        /// </summary>
        public void RecycleIfInactive(bool save = true)
        {
            if (!this.IsConnected && !this.IsBusy)
            {
                PlayerComponent.Instance.Recycle(this, save).Coroutine();
            }
        }

        public void LogError(string message)
        {
            this.Role.LogError(message);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// The players in this server's memory; one not in memory is loaded from Redis.
    /// </summary>
    public class PlayerComponent : SingleComponent<PlayerComponent>
    {
        private readonly Dictionary<long, Player> players = new Dictionary<long, Player>();

        /// <summary>
        /// A part keeps the class of a value held under a base type (a theme is one of its
        /// subclasses).
        /// </summary>
        public static readonly JsonSerializerSettings PartSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public int Count => this.players.Count;

        public IEnumerable<Player> GetAll()
        {
            return this.players.Values;
        }

        /// <summary>
        /// The player in memory, or null.
        /// </summary>
        public Player Get(long id)
        {
            return this.players.TryGetValue(id, out Player player) ? player : null;
        }

        /// <summary>
        /// The player in memory, else its role loaded from Redis (and kept in memory); null when
        /// no such role is stored.
        /// </summary>
        public async ETTask<Player> GetOrLoad(long id)
        {
            Player player = this.Get(id);
            if (player != null)
            {
                return player;
            }

            using CoroutineLock dbLock = await CoroutineLockComponent.Instance.Wait(CoroutineLockType.DB, id, nameof(GetOrLoad));
            player = this.Get(id);
            if (player != null)
            {
                return player;
            }
            string guid = id.UID();
            var role = new Role { Id = id };
            bool found = false;
            foreach (FieldInfo part in Role.Parts)
            {
                string json = await Redis.USER.GetAsync(RedisConst.GenerateKey(guid, part.Name));
                if (json != null)
                {
                    part.SetValue(role, JsonConvert.DeserializeObject(json, part.FieldType, PartSettings));
                    found = true;
                }
            }
            if (!found)
            {
                return null;
            }

            player = new Player(role);
            this.players[id] = player;
            return player;
        }

        /// <summary>
        /// Writes every part of the role to Redis.
        /// </summary>
        public async ETTask Save(Role role)
        {
            foreach (FieldInfo part in Role.Parts)
            {
                await Redis.USER.SetAsync(RedisConst.GenerateKey(role.Guid, part.Name), JsonConvert.SerializeObject(part.GetValue(role), part.FieldType, PartSettings));
            }
        }

        /// <summary>
        /// Saves every player in memory.
        /// </summary>
        public async ETTask SaveAll()
        {
            foreach (Player player in new List<Player>(this.GetAll()))
            {
                await this.Save(player.Role);
            }
        }

        /// <summary>
        /// Runs the action in the player's queue, unless the queue already holds limit operations.
        /// </summary>
        public ETTask Dispatch(Player player, Func<Role, ETTask> action, string name, int limit)
        {
            CoroutineLockTable table = CoroutineLockComponent.Instance.Get(CoroutineLockType.Player);
            if (table.TryGetValue(player.Role.Id, out CoroutineLockQueue queue) && queue.Count >= limit)
            {
                throw new InvalidOperationException($"{name}: the queue of {player.Guid} holds {queue.Count} operations");
            }
            return player.ExecuteAction(action, name);
        }

        /// <summary>
        /// A horn (a broadcast of its type and arguments) to every logged-in client.
        /// </summary>
        public void ServerHorn(int type, object[] args)
        {
            foreach (Player player in this.players.Values)
            {
                player.Session?.Push(new DData("horn", type, "args", args));
            }
        }

        /// <summary>
        /// Drops an inactive player from memory, saving it first with save.
        /// </summary>
        public async ETTask Recycle(Player player, bool save)
        {
            if (save)
            {
                await this.Save(player.Role);
            }
            if (!player.IsConnected && !player.IsBusy && this.Get(player.Role.Id) == player)
            {
                this.players.Remove(player.Role.Id);
            }
        }

        /// <summary>
        /// Runs the action on the role of every player in memory; a failing one is logged under
        /// the tag and the others still run.
        /// </summary>
        public void BroadcastAction(Action<Role> action, string tag)
        {
            foreach (Player player in new List<Player>(this.players.Values))
            {
                try
                {
                    action(player.Role);
                }
                catch (Exception e)
                {
                    Log.Error($"{tag} on {player.Guid}: {e}");
                }
            }
        }

        /// <summary>
        /// Sends a push to the role's home server (this one): the IPushHandler of that name runs
        /// on the role, loaded when it is not in memory, and the role is saved.
        /// </summary>
        public void Push(string guid, string name, DData args)
        {
            this.PushAsync(guid, name, args).Coroutine();
        }

        private async ETVoid PushAsync(string guid, string name, DData args)
        {
            IPushHandler handler = IPushHandler.Get(name);
            if (handler == null)
            {
                Log.Error($"push {name} to {guid}: no such handler");
                return;
            }
            Player player = await this.GetOrLoad(guid.UID());
            if (player == null)
            {
                Log.Error($"push {name} to {guid}: no such role");
                return;
            }
            await handler.Run(player.Role, args);
            await this.Save(player.Role);
        }

        /// <summary>
        /// Saves the player's role and drops it from memory.
        /// </summary>
        public async ETTask Unload(long id)
        {
            Player player = this.Get(id);
            if (player == null)
            {
                return;
            }
            await this.Save(player.Role);
            this.players.Remove(id);
        }
    }
}

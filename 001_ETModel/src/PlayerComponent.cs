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

            string guid = id.UID();
            var role = new Role { Id = id };
            bool found = false;
            foreach (FieldInfo part in Role.Parts)
            {
                string json = await Redis.USER.GetAsync(RedisConst.GenerateKey(guid, part.Name));
                if (json != null)
                {
                    part.SetValue(role, JsonConvert.DeserializeObject(json, part.FieldType));
                    found = true;
                }
            }
            if (!found)
            {
                return null;
            }

            // Another load of the same role may have finished while this one waited.
            player = this.Get(id) ?? new Player(role);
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
                await Redis.USER.SetAsync(RedisConst.GenerateKey(role.Guid, part.Name), JsonConvert.SerializeObject(part.GetValue(role)));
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
        /// The recent server-wide horns (banners that every online client shows), oldest first.
        /// </summary>
        public readonly List<DData> Horns = new List<DData>();

        public const int MaxHorns = 50;

        public void ServerHorn(int type, object[] args)
        {
            this.Horns.Add(new DData("type", type, "args", args, "time", DateMgr.Game.Now));
            if (this.Horns.Count > MaxHorns)
            {
                this.Horns.RemoveAt(0);
            }
            Log.Info($"horn {type}: {string.Join(",", args)}");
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

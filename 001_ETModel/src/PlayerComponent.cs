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
        private static readonly JsonSerializerSettings PartSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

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
                    part.SetValue(role, JsonConvert.DeserializeObject(json, part.FieldType, PartSettings));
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
                await Redis.USER.SetAsync(RedisConst.GenerateKey(role.Guid, part.Name), JsonConvert.SerializeObject(part.GetValue(role), part.FieldType, PartSettings));
            }
        }

        /// <summary>
        /// Drops the player from memory without saving it.
        /// </summary>
        public void Remove(long id)
        {
            this.players.Remove(id);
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

/*
 * Keeps the server's legions in memory. When the component awakes it loads them from the common
 * Redis hash at RedisKey, then saves them all every SaveInterval until it is disposed. Lookups
 * read the in-memory map. Replicas are cached summaries holding guid, name and level; each is
 * built from a local legion or, failing that, from the Redis hash, and stays cached until
 * RemoveReplica.
 */
using System.Collections.Generic;
using ETModel;
using Newtonsoft.Json;

namespace ETHotfix
{
    [ObjectSystem]
    public class LegionComponentAwakeSystem : AwakeSystem<LegionComponent>
    {
        public override void Awake(LegionComponent self)
        {
            // The task is started without awaiting, so Awake returns at once while the load and
            // the save loop carry on.
            self.Run().Coroutine();
        }
    }

    /// <summary>
    /// The legions of this server: loaded from Redis at start and written back every
    /// SaveInterval; replicas of any legion read from there.
    /// </summary>
    public static class LegionSystem
    {
        /// <summary>
        /// This is 60,000 milliseconds, one minute between saves.
        /// </summary>
        public const long SaveInterval = 60 * 1000;

        public static async ETTask Run(this LegionComponent self)
        {
            await self.LoadAsync();
            // The loop stops when the component is disposed, the timer component is gone, or the
            // wait returns false. Disposal is checked again after the wait, so a component
            // disposed during the wait is not saved.
            while (!self.IsDisposed && TimerComponent.Instance != null && await TimerComponent.Instance.WaitAsync(SaveInterval) && !self.IsDisposed)
            {
                await self.SaveAsync();
            }
        }

        public static async ETTask LoadAsync(this LegionComponent self)
        {
            foreach (KeyValuePair<string, string> pair in await Redis.COMMON.HashGetAllAsync(LegionComponent.RedisKey))
            {
                // Indexer assignment means a legion already in memory with the same guid is
                // replaced by the stored copy.
                self.Legions[pair.Key] = JsonConvert.DeserializeObject<Legion>(pair.Value);
            }
        }

        public static async ETTask SaveAsync(this LegionComponent self)
        {
            var all = new DData();
            foreach (Legion legion in self.Legions.Values)
            {
                // The snapshot is keyed by each legion's Guid and written as one DData to
                // RedisKey.
                all[legion.Guid] = legion;
            }
            await Redis.COMMON.SaveDDataAsync(LegionComponent.RedisKey, all);
        }

        public static IEnumerable<Legion> GetAll(this LegionComponent self)
        {
            return self.Legions.Values;
        }

        public static Legion GetLegion(this LegionComponent self, string guid)
        {
            return self.Legions.TryGetValue(guid, out Legion legion) ? legion : null;
        }

        public static void RemoveReplica(this LegionComponent self, string guid)
        {
            self.Replicas.Remove(guid);
        }

        /// <summary>
        /// The replica held of the legion, else one made from the legion here or as Redis keeps
        /// it; null for a legion that is nowhere.
        /// </summary>
        public static async ETTask<LegionReplica> GetReplicaAsync(this LegionComponent self, string guid)
        {
            if (self.Replicas.TryGetValue(guid, out LegionReplica replica))
            {
                return replica;
            }
            Legion legion = self.GetLegion(guid);
            if (legion == null)
            {
                string json = await Redis.COMMON.HashGetAsync(LegionComponent.RedisKey, guid);
                legion = json == null ? null : JsonConvert.DeserializeObject<Legion>(json);
            }
            // A legion missing from both memory and Redis is not cached, so later calls for it
            // query Redis again.
            if (legion == null)
            {
                return null;
            }
            // The replica copies Name and Level once. Later changes to the legion do not reach it
            // until it is removed and rebuilt.
            replica = new LegionReplica { Guid = legion.Guid, Name = legion.Name, Level = legion.Level };
            self.Replicas[guid] = replica;
            return replica;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The battle logs: each fought battle's log goes to the Redis hash and the Mongo store.
    /// </summary>
    public static class BattleLogDataSystem
    {
        public static void Save(this BattleLogDataComponent self, string guid, int type, DData log)
        {
            string id = IdGenerater.GenerateId().UID();
            var document = new DData("_id", id, "guid", guid, "type", type, "time", DateMgr.Game.Now, "log", log);
            Redis.USER.HashSetAsync(BattleLogDataComponent.RedisKey, id, Serializer.JsonText.Serialize(document)).Coroutine();
            self.Collection.InsertOne(document);
        }

        /// <summary>
        /// Drops the logs in Redis.
        /// </summary>
        public static void ClearAll(this BattleLogDataComponent self)
        {
            Redis.USER.RemoveKey(BattleLogDataComponent.RedisKey);
        }

        /// <summary>
        /// Deletes the logs in the Mongo store: how many, or -1 when it failed.
        /// </summary>
        public static async ETTask<long> ClearAllAsync(this BattleLogDataComponent self)
        {
            try
            {
                return await Executor.I.Wait(() => self.Collection.DeleteMany(), nameof(ClearAllAsync));
            }
            catch (System.Exception e)
            {
                Log.Error(e);
                return -1;
            }
        }
    }
}

using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class LogRecordComponentSystem
    {
        private static string RecordKey(string guid, string type)
        {
            return RedisConst.GenerateKey(guid, "m:" + type);
        }

        /// <summary>
        /// Keeps a report for the receiver: its values as p0, p1... and its number as id.
        /// </summary>
        public static void Record(this LogRecordComponent self, string type, string receiver, params object[] args)
        {
            RecordAsync(type, receiver, args).Coroutine();
        }

        private static async ETTask RecordAsync(string type, string receiver, object[] args)
        {
            var record = new DData(args.Length + 1);
            for (int i = 0; i < args.Length; i++)
            {
                record[ParamKey.GetParam(i)] = args[i];
            }
            record["id"] = await Redis.USER.IncrementAsync(RedisConst.GenerateKey(receiver, "m:ver"));
            await Redis.USER.ListPushAsync(RecordKey(receiver, type), record.ToString(), LogRecordComponent.MaxRecords);
        }

        /// <summary>
        /// A role's reports of a type: {"data": {id: report}}.
        /// </summary>
        public static async ETTask<DData> LoadRecordsByGuid(LogRecordComponent self, string guid, string type)
        {
            var data = new DData();
            foreach (string json in await Redis.USER.ListRangeAsync(RecordKey(guid, type)))
            {
                DData record = Serializer.JsonText.Deserialize<DData>(json);
                data[record.QueryString("id")] = record;
            }
            return new DData("data", data);
        }

        /// <summary>
        /// Drops a role's reports of a type; whether it had any.
        /// </summary>
        public static ETTask<bool> CleanupAsync(LogRecordComponent self, string type, string guid)
        {
            return Redis.USER.RemoveKeyAsync(RecordKey(guid, type));
        }
    }
}

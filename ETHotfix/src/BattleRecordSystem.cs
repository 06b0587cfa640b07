using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Battle reports: each battle BattleHelper fights is kept under its type and group, and
    /// clients (and the GM export) list and read them.
    /// </summary>
    public static class BattleRecordSystem
    {
        /// <summary>
        /// Keeps a fought battle's report: the attacker's team with its stats (r), the enemy (e)
        /// and the reply (logDb, resultDb). Records that drop out of both lists are deleted.
        /// </summary>
        public static async ETTask Record(this BattleRecordComponent self, BattleType type, long group, DData team, DData enemy, DData reply)
        {
            string id = IdGenerater.GenerateId().UID();
            long power = team.QueryData("team")?.QueryLong("Power") ?? 0;
            long time = DateMgr.Game.Now;
            var avatar = new DData();
            avatar.Copy(team);
            avatar["stat"] = new DData("damage", reply.QueryLong("checkDamage"), "units", reply.QueryData("resultDb")?.Query("atk"));
            var detail = new DData("id", id, "type", (int)type, "group", group, "time", time, "power", power,
                "r", avatar, "e", enemy, "logDb", reply.QueryData("logDb"), "resultDb", reply.QueryData("resultDb"));
            await Redis.COMMON.SetAsync(BattleRecordComponent.GetRecordKey(id), Serializer.JsonText.Serialize(detail));

            string key = BattleRecordComponent.GetListKey((int)type, group);
            DData lists = await LoadLists(key);
            List<DData> latest = lists.QueryDataArray("t").ToList();
            List<DData> strongest = lists.QueryDataArray("p").ToList();
            latest.Insert(0, new DData("id", id, "time", time));
            strongest.Add(new DData("id", id, "power", power));
            strongest = strongest.OrderByDescending(r => r.QueryLong("power")).ToList();
            var dropped = new List<DData>();
            dropped.AddRange(latest.Skip(BattleRecordComponent.Max));
            dropped.AddRange(strongest.Skip(BattleRecordComponent.Max));
            latest = latest.Take(BattleRecordComponent.Max).ToList();
            strongest = strongest.Take(BattleRecordComponent.Max).ToList();
            foreach (DData record in dropped)
            {
                string dropId = record.QueryString("id");
                if (!latest.Concat(strongest).Any(r => r.QueryString("id") == dropId))
                {
                    await Redis.COMMON.RemoveKeyAsync(BattleRecordComponent.GetRecordKey(dropId));
                }
            }
            await Redis.COMMON.SetAsync(key, Serializer.JsonText.Serialize(new DData("p", strongest, "t", latest)));
        }

        private static async ETTask<DData> LoadLists(string key)
        {
            string json = await Redis.COMMON.GetAsync(key);
            return json == null ? new DData("p", new DData[0], "t", new DData[0]) : Serializer.JsonText.Deserialize<DData>(json);
        }

        /// <summary>
        /// The records kept of a battle type and group: p the strongest, t the latest ({id, power}
        /// and {id, time}); an empty reply when there are none.
        /// </summary>
        public static async ETTask<DData> CMD_LOAD_BATTLE_RECORD(this BattleRecordComponent self, DData args)
        {
            string json = await Redis.COMMON.GetAsync(BattleRecordComponent.GetListKey(args.QueryInt("type"), args.QueryLong("group")));
            return json == null ? new DData() : Serializer.JsonText.Deserialize<DData>(json);
        }

        /// <summary>
        /// A record of a battle type and group, from its strongest (power) or latest list: its
        /// detail as d, or an error when the list does not hold it.
        /// </summary>
        public static async ETTask<DData> CMD_QUERY_BATTLE_RECORD(this BattleRecordComponent self, Role role = null, DData args = null)
        {
            string id = args.QueryString("id");
            DData lists = await LoadLists(BattleRecordComponent.GetListKey(args.QueryInt("type"), args.QueryLong("group")));
            DData[] list = lists.QueryDataArray(args.QueryBoolean("power") ? "p" : "t");
            string json = list.Any(r => r.QueryString("id") == id) ? await Redis.COMMON.GetAsync(BattleRecordComponent.GetRecordKey(id)) : null;
            if (json == null)
            {
                return ResponseUtil.CommonError(CodeDef.BattleRecord_NotFound);
            }
            return new DData("d", Serializer.JsonText.Deserialize<DData>(json));
        }
    }
}

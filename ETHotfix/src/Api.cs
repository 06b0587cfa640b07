using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The calls this game makes to the other servers of the cluster. On this machine one process
    /// plays every role, so each reaches its receiver in process.
    /// </summary>
    public static partial class Api
    {
        /// <summary>
        /// The rank service: boards by rank type, sub id (a theme, a region, 0) and period.
        /// </summary>
        public static class Rank
        {
            public static Stubs.RankService Service = new Stubs.RankService();

            public static async ETTask InsertAsync(int rankType, long sub, long period, string guid, long score)
            {
                Service.Insert(rankType, sub, period, guid, score, App.DistId);
                await ETTask.CompletedTask;
            }

            /// <summary>
            /// The role and those around it ({guid, score, rank, dist} each).
            /// </summary>
            public static async ETTask<List<DData>> QueryAroundAsync(int rankType, long sub, string guid, int before, int after, long period)
            {
                return ToData(Service.Around(rankType, sub, period, guid, before, after));
            }

            public static ETTask<RankMember[]> QueryMembersAsync(int board, int from, int to)
            {
                return QueryRangeAsync(board, 0, 0, from, to);
            }

            /// <summary>
            /// The members of a board (rank type, sub id, period) ranked from to to.
            /// </summary>
            public static async ETTask<RankMember[]> QueryRangeAsync(int rankType, long sub, long period, int from, int to)
            {
                return Service.Range(rankType, sub, period, from, to).ConvertAll(e => new RankMember { Rank = e.Rank, Dist = e.Dist, Guid = e.Guid, Score = e.Score }).ToArray();
            }

            /// <summary>
            /// Settles a board at the time: the service keeps its whole ranking then (n is the
            /// callers' and the stand-in does not read it).
            /// </summary>
            public static async ETTask BalanceRankAsync(int rankType, int id, long time, int n)
            {
                Service.Balance(rankType, id, 0, time);
                await ETTask.CompletedTask;
            }

            public static async ETTask DropAsync(int rankType, long sub)
            {
                Service.Drop(rankType, sub);
                await ETTask.CompletedTask;
            }

            private static List<DData> ToData(List<Stubs.RankService.Entry> entries)
            {
                return entries.ConvertAll(e => new DData("guid", e.Guid, "score", e.Score, "rank", e.Rank, "dist", e.Dist));
            }
        }
    }

    public static partial class Api
    {
        /// <summary>
        /// The broadcast service: a line for the players of this dist, or of the whole zone.
        /// </summary>
        public static class Horn
        {
            public static Stubs.HornService Service = new Stubs.HornService();

            public const string Zone = "zone";

            public static void SendZone(HornType type, string name, int cfgId, int item, int num)
            {
                Service.Send(Zone, Line(type, name, cfgId, item, num));
            }

            public static void SendDist(HornType type, string name, int cfgId, int item, int num)
            {
                Service.Send(App.DistId.ToString(), Line(type, name, cfgId, item, num));
            }

            private static DData Line(HornType type, string name, int cfgId, int item, int num)
            {
                return new DData("type", (int)type, "name", name, "cfg", cfgId, "item", item, "num", num, "dist", App.DistId);
            }
        }

        /// <summary>
        /// The log server: news of a server (by charge type) and the charge records of draws.
        /// </summary>
        public static class LogRecord
        {
            public static Stubs.LogRecordService Service = new Stubs.LogRecordService();

            public const string Draw = "draw";

            public static void SendServer(string type, int cfgId, string name, int item, int num)
            {
                Service.Add(type ?? "", new DData("cfg", cfgId, "name", name, "item", item, "num", num, "dist", App.DistId, "time", DateMgr.Game.Now));
            }

            /// <summary>
            /// A paid draw: what paid for it and what it gave (nums: counts above 1, or null).
            /// </summary>
            public static void SendDraw(long actorId, int themeId, long start, int cost, int costNum, int[] rewards, int[] nums)
            {
                Service.Add(Draw, new DData("actor", actorId, "theme", themeId, "start", start, "cost", cost, "costNum", costNum,
                    "rewards", rewards, "nums", nums, "dist", App.DistId, "time", DateMgr.Game.Now));
            }
        }
    }

    /// <summary>
    /// A member of a rank board.
    /// </summary>
    public class RankMember
    {
        public int Rank;
        public int Dist;
        public string Guid;
        public long Score;
    }
}

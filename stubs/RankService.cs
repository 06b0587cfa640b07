// Stand-in for the cluster's rank service (another server): it keeps the scores it is sent, one
// board per (rank type, sub id, period), in memory, and answers the rankings from them. A balance
// keeps the board's ranking as it stood at that time.
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    public class RankService
    {
        public class Entry
        {
            public string Guid;
            public long Score;
            public long Time;
            public int Dist;
            public int Rank;
        }

        private readonly Dictionary<(int, long, long), Dictionary<string, Entry>> boards = new Dictionary<(int, long, long), Dictionary<string, Entry>>();
        private readonly Dictionary<(int, long, long), List<Entry>> balanced = new Dictionary<(int, long, long), List<Entry>>();
        private long order;

        /// <summary>
        /// Sets a member's score; the earlier of two equal scores ranks first.
        /// </summary>
        public void Insert(int type, long sub, long period, string guid, long score, int dist)
        {
            if (!this.boards.TryGetValue((type, sub, period), out Dictionary<string, Entry> board))
            {
                board = new Dictionary<string, Entry>();
                this.boards.Add((type, sub, period), board);
            }
            board[guid] = new Entry { Guid = guid, Score = score, Time = ++this.order, Dist = dist };
        }

        private List<Entry> Ranking(int type, long sub, long period)
        {
            if (!this.boards.TryGetValue((type, sub, period), out Dictionary<string, Entry> board))
            {
                return new List<Entry>();
            }
            // Copies: a balanced ranking keeps its ranks when the board is ranked again.
            return board.Values.OrderByDescending(e => e.Score).ThenBy(e => e.Time)
                .Select((e, i) => new Entry { Guid = e.Guid, Score = e.Score, Time = e.Time, Dist = e.Dist, Rank = i + 1 }).ToList();
        }

        /// <summary>
        /// The members ranked from to to (1 is the first), in order.
        /// </summary>
        public List<Entry> Range(int type, long sub, long period, int from, int to)
        {
            return this.Ranking(type, sub, period).Where(e => e.Rank >= from && e.Rank <= to).ToList();
        }

        /// <summary>
        /// The member and the ones ranked just before and after it; none when it is not ranked.
        /// </summary>
        public List<Entry> Around(int type, long sub, long period, string guid, int before, int after)
        {
            List<Entry> list = this.Ranking(type, sub, period);
            int index = list.FindIndex(e => e.Guid == guid);
            return index < 0 ? new List<Entry>() : list.Skip(System.Math.Max(0, index - before)).Take(index - System.Math.Max(0, index - before) + after + 1).ToList();
        }

        /// <summary>
        /// Keeps the board's ranking at the time; the count of members kept.
        /// </summary>
        public int Balance(int type, long sub, long period, long time)
        {
            List<Entry> list = this.Ranking(type, sub, period);
            this.balanced[(type, sub, time)] = list;
            return list.Count;
        }

        public List<Entry> GetBalanced(int type, long sub, long time)
        {
            return this.balanced.TryGetValue((type, sub, time), out List<Entry> list) ? list : null;
        }

        public void Drop(int type, long sub)
        {
            foreach ((int, long, long) key in this.boards.Keys.Where(k => k.Item1 == type && k.Item2 == sub).ToList())
            {
                this.boards.Remove(key);
            }
        }
    }
}

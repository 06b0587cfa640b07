using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ETModel
{
    public enum TimeUnitType
    {
        Second = 1,
        Minute = 60,
        Hour = 3600,
        Day = 86400,
        Week = 604800,
    }

    /// <summary>
    /// A season schedule: (offset, state) nodes from a start time on the game clock. The main loop
    /// moves it from node to node and calls its handler at each. With an interval the schedule
    /// repeats: each loop lasts the smallest whole number of intervals that holds every node.
    /// States compare by the order of their nodes, not by value.
    /// </summary>
    public class ChainTimer : IDisposable
    {
        private static readonly List<ChainTimer> s_Running = new List<ChainTimer>();

        private List<(int Offset, int State)> nodes = new List<(int, int)>();
        private Action<ChainTimer> handler;
        private long firstStart;
        private long endTime;
        private long interval;
        private int offset;
        private bool debug;
        private bool skipLoop;
        private bool skipNode;
        private int index = -1;
        private bool running;

        public string Name { get; private set; }

        /// <summary>
        /// How many loops came before the current one.
        /// </summary>
        public int Loops { get; private set; }

        public int State => this.index >= 0 ? this.nodes[this.index].State : 0;

        /// <summary>
        /// The start of the current loop.
        /// </summary>
        public long StartTime => this.firstStart + this.Loops * this.Period;

        public long PrevLoopsTime => this.StartTime - this.Period;

        public string StartTimeDesc => DateMgr.Game.GetTimeDesc(this.StartTime);

        private long Period
        {
            get
            {
                if (this.interval <= 0 || this.nodes.Count == 0)
                {
                    return 0;
                }
                long span = Math.Max(1, this.nodes.Max(n => n.Offset));
                return (span + this.interval - 1) / this.interval * this.interval;
            }
        }

        public static ChainTimer Create(string name)
        {
            return new ChainTimer { Name = name };
        }

        public ChainTimer SetTime(long start)
        {
            this.firstStart = start;
            return this;
        }

        /// <summary>
        /// A schedule that ends: after end the timer stays at its last node.
        /// </summary>
        public ChainTimer SetTime(long start, long end)
        {
            this.firstStart = start;
            this.endTime = end;
            return this;
        }

        /// <summary>
        /// The start as yyyyMMddHHmmss on the game clock.
        /// </summary>
        public ChainTimer SetTime(string start)
        {
            return this.SetTime(DateMgr.Game.GetTime(start, "yyyyMMddHHmmss"));
        }

        public ChainTimer SetInterval(int count, TimeUnitType unit)
        {
            this.interval = (long)count * (int)unit;
            return this;
        }

        /// <summary>
        /// Adds a node at an offset in seconds from the start; nodes at the same offset keep the
        /// order they were added in.
        /// </summary>
        public ChainTimer AddNode(int offset, int state)
        {
            this.nodes.Add((offset, state));
            return this;
        }

        /// <summary>
        /// Adds a node the given seconds after the last one added.
        /// </summary>
        public ChainTimer AppendNode(int delta, int state)
        {
            int last = this.nodes.Count > 0 ? this.nodes[this.nodes.Count - 1].Offset : 0;
            return this.AddNode(last + delta, state);
        }

        public ChainTimer SetHandler(Action<ChainTimer> action)
        {
            this.handler = action;
            return this;
        }

        /// <summary>
        /// Runs every node the given seconds later.
        /// </summary>
        public ChainTimer SetOffset(int seconds)
        {
            this.offset = seconds;
            return this;
        }

        public ChainTimer ConfigDebug(bool enable = true)
        {
            this.debug = enable;
            return this;
        }

        /// <summary>
        /// When started late, begin at the current loop instead of running the missed ones.
        /// </summary>
        public ChainTimer ConfigSkipLoop(bool enable = true)
        {
            this.skipLoop = enable;
            return this;
        }

        /// <summary>
        /// When several nodes are due at once, call the handler for the last only.
        /// </summary>
        public ChainTimer ConfigSkipNode(bool enable = true)
        {
            this.skipNode = enable;
            return this;
        }

        public long GetNodeTime()
        {
            return this.GetNodeTime(Math.Max(this.index, 0));
        }

        private long GetNodeTime(int i)
        {
            return this.StartTime + this.nodes[i].Offset + this.offset;
        }

        private int IndexOf(int state)
        {
            return this.nodes.FindIndex(n => n.State == state);
        }

        /// <summary>
        /// Whether the current node lies from the node of start to the node of end, both included.
        /// </summary>
        public bool IsInRange(int start, int end)
        {
            int s = this.IndexOf(start);
            int e = this.nodes.FindLastIndex(n => n.State == end);
            return s >= 0 && e >= 0 && this.index >= s && this.index <= e;
        }

        /// <summary>
        /// Like IsInRange, but the node of end is left out.
        /// </summary>
        public bool IsInRangeNoEnd(int start, int end)
        {
            int s = this.IndexOf(start);
            int e = this.IndexOf(end);
            return s >= 0 && e >= 0 && this.index >= s && this.index < e;
        }

        public bool IsGreaterOrEqual(int state)
        {
            int s = this.IndexOf(state);
            return s >= 0 && this.index >= s;
        }

        /// <summary>
        /// Moves to the node of the game clock's now, calls the handler, and from then on follows
        /// the clock in the main loop.
        /// </summary>
        public void Start()
        {
            this.nodes = this.nodes.OrderBy(n => n.Offset).ToList();
            this.index = -1;
            this.Loops = 0;
            long now = DateMgr.Game.Now;
            long period = this.Period;
            if (this.skipLoop && period > 0 && now > this.firstStart + this.offset)
            {
                this.Loops = (int)((now - this.firstStart - this.offset) / period);
            }
            this.Advance(now);
            if (!this.running)
            {
                this.running = true;
                s_Running.Add(this);
            }
        }

        private void Advance(long now)
        {
            bool pending = false;
            while (this.nodes.Count > 0)
            {
                bool wrap = this.index + 1 >= this.nodes.Count;
                if (wrap && this.Period <= 0)
                {
                    break;
                }
                long next = wrap ? this.StartTime + this.Period + this.nodes[0].Offset + this.offset : this.GetNodeTime(this.index + 1);
                if (next > now || (this.endTime > 0 && next > this.endTime + this.offset))
                {
                    break;
                }
                if (wrap)
                {
                    this.Loops++;
                    this.index = -1;
                }
                this.index++;
                if (this.skipNode)
                {
                    pending = true;
                }
                else
                {
                    this.Fire();
                }
            }
            if (pending)
            {
                this.Fire();
            }
        }

        private void Fire()
        {
            if (this.debug)
            {
                Log.Debug($"ChainTimer {this.Name} loop {this.Loops} state {this.State} at {DateMgr.Game.GetTimeDesc(this.GetNodeTime())}");
            }
            try
            {
                this.handler?.Invoke(this);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public static void UpdateAll()
        {
            if (s_Running.Count == 0)
            {
                return;
            }
            long now = DateMgr.Game.Now;
            foreach (ChainTimer timer in s_Running.ToArray())
            {
                if (timer.running)
                {
                    timer.Advance(now);
                }
            }
        }

        public void Dispose()
        {
            this.running = false;
            this.handler = null;
            s_Running.Remove(this);
        }
    }
}

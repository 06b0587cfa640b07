using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A schedule of (offset, state) nodes from a start time on the game clock. The main loop moves
    /// it from node to node and calls its handler at each; with an interval the schedule repeats.
    /// </summary>
    public class ChainTimer : IDisposable
    {
        private static readonly List<ChainTimer> s_Running = new List<ChainTimer>();

        private readonly List<(int Offset, int State)> nodes = new List<(int, int)>();
        private Action<ChainTimer> handler;
        private int index = -1;
        private bool running;

        public string Name { get; private set; }
        public long StartTime { get; private set; }
        public int State => this.index >= 0 ? this.nodes[this.index].State : 0;

        public static ChainTimer Create(string name)
        {
            return new ChainTimer { Name = name };
        }

        public ChainTimer SetTime(long start)
        {
            this.StartTime = start;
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
        /// Adds a node the given seconds after the previous one.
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

        public long GetNodeTime()
        {
            return this.GetNodeTime(Math.Max(this.index, 0));
        }

        private long GetNodeTime(int i)
        {
            return this.StartTime + this.nodes[i].Offset;
        }

        /// <summary>
        /// Moves to the node of the game clock's now, calls the handler for it, and from then on
        /// follows the clock in the main loop.
        /// </summary>
        public void Start()
        {
            this.index = -1;
            this.Advance(DateMgr.Game.Now, false);
            if (this.index >= 0)
            {
                this.Fire();
            }
            if (!this.running)
            {
                this.running = true;
                s_Running.Add(this);
            }
        }

        private void Advance(long now, bool fire)
        {
            while (this.index + 1 < this.nodes.Count && this.GetNodeTime(this.index + 1) <= now)
            {
                this.index++;
                if (fire)
                {
                    this.Fire();
                }
            }
        }

        private void Fire()
        {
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
                    timer.Advance(now, true);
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

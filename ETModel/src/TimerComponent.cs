using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Millisecond waits, resumed by the main loop when they are due.
    /// </summary>
    public class TimerComponent : SingleComponent<TimerComponent>
    {
        private readonly SortedDictionary<long, List<ETTask<bool>>> waits = new SortedDictionary<long, List<ETTask<bool>>>();

        public static long NowMs => Environment.TickCount64;

        private int second;
        private int day;

        /// <summary>
        /// Resumes after the given milliseconds with true, or with false when the component is
        /// disposed first.
        /// </summary>
        public ETTask<bool> WaitAsync(long ms)
        {
            var task = ETTask<bool>.Create();
            long till = NowMs + Math.Max(0, ms);
            if (!this.waits.TryGetValue(till, out List<ETTask<bool>> list))
            {
                list = new List<ETTask<bool>>();
                this.waits.Add(till, list);
            }
            list.Add(task);
            return task;
        }

        public void Update()
        {
            ChainTimer.UpdateAll();
            this.UpdateDay();
            long now = NowMs;
            while (this.waits.Count > 0)
            {
                using var e = this.waits.GetEnumerator();
                e.MoveNext();
                if (e.Current.Key > now)
                {
                    break;
                }
                this.waits.Remove(e.Current.Key);
                foreach (ETTask<bool> task in e.Current.Value)
                {
                    task.SetResult(true);
                }
            }
        }

        /// <summary>
        /// Raises the "Daily" event when the game clock enters a new day (not when it is moved
        /// back).
        /// </summary>
        private void UpdateDay()
        {
            int now = DateMgr.Game.Now;
            if (now == this.second)
            {
                return;
            }
            this.second = now;
            int today = DateMgr.Game.GetDayStartTime(now);
            bool next = this.day != 0 && today > this.day;
            this.day = today;
            if (next)
            {
                EventSystem.Instance.Run("Daily");
            }
        }

        protected override void OnDisposed()
        {
            var all = new List<List<ETTask<bool>>>(this.waits.Values);
            this.waits.Clear();
            foreach (List<ETTask<bool>> list in all)
            {
                foreach (ETTask<bool> task in list)
                {
                    task.SetResult(false);
                }
            }
            base.OnDisposed();
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The battlefield's clock: waits of whole 200 ms frames (any wait takes at least one), resumed
    /// by the frame loop with true, or with false when the token is cancelled or the battle ends.
    /// </summary>
    public class FrameTimer
    {
        public const int FrameMs = 200;

        /// <summary>
        /// A frame's length in seconds.
        /// </summary>
        public static readonly Fix64 FrameSeconds = Fix64.New(FrameMs) / 1000;

        public int Frame { get; private set; }

        private readonly SortedDictionary<int, List<ETTask<bool>>> waits = new SortedDictionary<int, List<ETTask<bool>>>();

        public ETTask<bool> WaitAsync(long ms, CancellationToken? token = null)
        {
            var task = ETTask<bool>.Create();
            int till = this.Frame + (int)System.Math.Max(1, (ms + FrameMs - 1) / FrameMs);
            if (!this.waits.TryGetValue(till, out List<ETTask<bool>> list))
            {
                list = new List<ETTask<bool>>();
                this.waits.Add(till, list);
            }
            list.Add(task);
            token?.Register(() => Complete(task, false));
            return task;
        }

        private static void Complete(ETTask<bool> task, bool result)
        {
            if (!task.IsCompleted)
            {
                task.SetResult(result);
            }
        }

        /// <summary>
        /// Moves to the next frame and resumes the waits that are due.
        /// </summary>
        public void Update()
        {
            this.Frame++;
            while (this.waits.Count > 0)
            {
                int first = 0;
                foreach (int key in this.waits.Keys)
                {
                    first = key;
                    break;
                }
                if (first > this.Frame)
                {
                    break;
                }
                List<ETTask<bool>> list = this.waits[first];
                this.waits.Remove(first);
                foreach (ETTask<bool> task in list)
                {
                    Complete(task, true);
                }
            }
        }

        public void CancelAll()
        {
            var lists = new List<List<ETTask<bool>>>(this.waits.Values);
            this.waits.Clear();
            foreach (List<ETTask<bool>> list in lists)
            {
                foreach (ETTask<bool> task in list)
                {
                    Complete(task, false);
                }
            }
        }
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The holder of one key's lock and the operations waiting for it, in order.
    /// </summary>
    public class CoroutineLockQueue
    {
        private readonly CoroutineLockTable table;
        private readonly Queue<(string Name, ETTask<CoroutineLock> Task)> waiters = new Queue<(string, ETTask<CoroutineLock>)>();

        public readonly long Key;

        public CoroutineLock Holder { get; private set; }

        public CoroutineLockQueue(CoroutineLockTable table, long key)
        {
            this.table = table;
            this.Key = key;
        }

        /// <summary>
        /// The holder and the waiters.
        /// </summary>
        public int Count => (this.Holder == null ? 0 : 1) + this.waiters.Count;

        /// <summary>
        /// The lock now if it is free, else when the operations before it are done.
        /// </summary>
        public ETTask<CoroutineLock> Wait(string name)
        {
            var task = ETTask<CoroutineLock>.Create();
            this.waiters.Enqueue((name, task));
            this.Notify();
            return task;
        }

        /// <summary>
        /// The operation that holds the lock now (null when none does).
        /// </summary>
        public object Peek()
        {
            return this.Holder;
        }

        /// <summary>
        /// The holder, then the waiters in order.
        /// </summary>
        public object[] ToArray()
        {
            var items = new List<object>();
            if (this.Holder != null)
            {
                items.Add(this.Holder);
            }
            foreach (var waiter in this.waiters)
            {
                items.Add(waiter.Name);
            }
            return items.ToArray();
        }

        /// <summary>
        /// Frees the lock from its holder; by force, while the holder still runs (it is logged).
        /// Notify then hands the lock on.
        /// </summary>
        public void Release(bool force)
        {
            if (force && this.Holder != null)
            {
                Log.Warning($"coroutine lock {this.table.Type}:{this.Key} released by force from {this.Holder}");
            }
            this.Holder = null;
        }

        /// <summary>
        /// Gives a free lock to the first waiter; a queue left with neither holder nor waiter
        /// leaves its table.
        /// </summary>
        public void Notify()
        {
            if (this.Holder != null)
            {
                return;
            }
            if (this.waiters.Count == 0)
            {
                this.table.Remove(this.Key);
                return;
            }
            var (name, task) = this.waiters.Dequeue();
            this.Holder = new CoroutineLock(this, name);
            task.SetResult(this.Holder);
        }
    }
}

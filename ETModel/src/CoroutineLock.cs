using System;

namespace ETModel
{
    /// <summary>
    /// A held coroutine lock: disposing it hands the queue to the next waiter. A lock that was
    /// released by force (CoroutineLockQueue.Release) no longer holds its queue, so disposing it
    /// then does nothing.
    /// </summary>
    public class CoroutineLock : IDisposable
    {
        public readonly CoroutineLockQueue Queue;
        public readonly string Name;

        public CoroutineLock(CoroutineLockQueue queue, string name)
        {
            this.Queue = queue;
            this.Name = name;
        }

        public void Dispose()
        {
            if (this.Queue.Holder == this)
            {
                this.Queue.Release(false);
                this.Queue.Notify();
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}

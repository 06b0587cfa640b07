using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ETModel
{
    /// <summary>
    /// Single-threaded synchronization context: whatever is posted to it runs on the main thread
    /// when the main loop pumps it.
    /// </summary>
    public class MainThreadSynchronizationContext : SynchronizationContext
    {
        public static readonly MainThreadSynchronizationContext Instance = new MainThreadSynchronizationContext();

        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            this.queue.Enqueue(() => callback(state));
        }

        public void Post(Action action)
        {
            this.queue.Enqueue(action);
        }

        public void Update()
        {
            while (this.queue.TryDequeue(out Action action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }
    }
}

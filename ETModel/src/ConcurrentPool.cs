using System.Collections.Concurrent;

namespace ETModel
{
    /// <summary>
    /// A thread-safe pool of reusable objects of one type.
    /// </summary>
    public class ConcurrentPool<T> where T : new()
    {
        private static readonly ConcurrentQueue<T> s_Pool = new ConcurrentQueue<T>();

        public static T Take()
        {
            return s_Pool.TryDequeue(out T item) ? item : new T();
        }

        public static void Recycle(T item)
        {
            s_Pool.Enqueue(item);
        }
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Reused lists, cleared when they are given back.
    /// </summary>
    public static class Pools
    {
        private static class ListPool<T>
        {
            public static readonly Stack<List<T>> Stack = new Stack<List<T>>();
        }

        public static List<T> GetList<T>()
        {
            lock (ListPool<T>.Stack)
            {
                return ListPool<T>.Stack.Count > 0 ? ListPool<T>.Stack.Pop() : new List<T>();
            }
        }

        public static void Release<T>(List<T> list)
        {
            list.Clear();
            lock (ListPool<T>.Stack)
            {
                ListPool<T>.Stack.Push(list);
            }
        }
    }
}

/*
 * Keeps one stack of spare lists and one of spare dictionaries for each generic type argument.
 * Nested static generic classes give each closed type its own stack. Get pops a spare collection
 * or creates a new one, and Release clears the collection and pushes it back. Each stack is locked
 * while it is used, so threads can share it. A caller must stop using a collection once it is
 * released, because the next Get may hand it out again.
 */
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Reused lists and dictionaries, cleared when they are given back.
    /// </summary>
    public static class Pools
    {
        private static class ListPool<T>
        {
            public static readonly Stack<List<T>> Stack = new Stack<List<T>>();
        }

        private static class DictPool<K, V>
        {
            public static readonly Stack<Dictionary<K, V>> Stack = new Stack<Dictionary<K, V>>();
        }

        public static Dictionary<K, V> GetDict<K, V>()
        {
            lock (DictPool<K, V>.Stack)
            {
                return DictPool<K, V>.Stack.Count > 0 ? DictPool<K, V>.Stack.Pop() : new Dictionary<K, V>();
            }
        }

        /// <summary>
        /// Gives the dictionary back; null is ignored.
        /// </summary>
        public static void Release<K, V>(Dictionary<K, V> dict)
        {
            if (dict == null)
            {
                return;
            }
            // Cleared before pushing, so Get always returns an empty dictionary; Clear keeps the
            // capacity it had grown to.
            dict.Clear();
            lock (DictPool<K, V>.Stack)
            {
                DictPool<K, V>.Stack.Push(dict);
            }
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
            // Unlike the dictionary Release, a null list is not ignored: Clear throws
            // NullReferenceException.
            list.Clear();
            lock (ListPool<T>.Stack)
            {
                ListPool<T>.Stack.Push(list);
            }
        }
    }
}

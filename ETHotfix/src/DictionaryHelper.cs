using System;
using System.Collections.Generic;

namespace ETHotfix
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// The value of the key, or the default when it is missing.
        /// </summary>
        public static V GetValue<K, V>(this Dictionary<K, V> dict, K key)
        {
            return dict.TryGetValue(key, out V value) ? value : default;
        }

        /// <summary>
        /// Visits the entries until the action returns true.
        /// </summary>
        public static void Foreach<K, V>(this Dictionary<K, V> dict, Func<K, V, bool> action)
        {
            foreach (KeyValuePair<K, V> pair in dict)
            {
                if (action(pair.Key, pair.Value))
                {
                    return;
                }
            }
        }

        public static void Foreach<K, V>(this Dictionary<K, V> dict, Action<K, V> action)
        {
            foreach (KeyValuePair<K, V> pair in dict)
            {
                action(pair.Key, pair.Value);
            }
        }

        public static void Foreach<K, V>(this Dictionary<K, V> dict, Action<K> action)
        {
            foreach (K key in dict.Keys)
            {
                action(key);
            }
        }
    
        /// <summary>
        /// Adds to the count of the key, which starts at 0.
        /// </summary>
        public static void AddValue<K>(this Dictionary<K, int> dict, K key, int value)
        {
            dict.TryGetValue(key, out int old);
            dict[key] = old + value;
        }

        /// <summary>
        /// Appends the value to the key's list, creating the list.
        /// </summary>
        public static void Add(this Dictionary<int, List<int>> dict, int key, int value)
        {
            if (!dict.TryGetValue(key, out List<int> list))
            {
                list = new List<int>();
                dict.Add(key, list);
            }
            list.Add(value);
        }
    }
}

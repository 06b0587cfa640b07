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
    }
}

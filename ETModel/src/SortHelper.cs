using System;
using System.Collections.Generic;

namespace ETModel
{
    public static class SortHelper
    {
        /// <summary>
        /// Sorts in place: ascending by the comparer when ascending is true, else descending.
        /// </summary>
        public static void SortQ<T>(this List<T> list, Comparison<T> comparison, bool ascending = true)
        {
            list.Sort(ascending ? comparison : (a, b) => comparison(b, a));
        }

        /// <summary>
        /// Sorts in place by a sort key: ascending when ascending is true, else larger first.
        /// </summary>
        public static void SortQ<T>(this List<T> list, Func<T, ulong> key, bool ascending)
        {
            list.SortQ((a, b) => key(a).CompareTo(key(b)), ascending);
        }

        public static void SortQ<T>(this T[] array, Func<T, ulong> key, bool ascending)
        {
            Array.Sort(array, ascending ? (a, b) => key(a).CompareTo(key(b)) : (a, b) => key(b).CompareTo(key(a)));
        }

        /// <summary>
        /// Writes value into bitCount bits of a sort key from startBit up; reverse writes
        /// (max - value), so a smaller value sorts higher.
        /// </summary>
        public static void SetSortValueBits(ref this ulong key, int startBit, int bitCount, int value, bool reverse = false)
        {
            ulong max = (1UL << bitCount) - 1;
            ulong bits = Math.Min((ulong)Math.Max(value, 0), max);
            if (reverse)
            {
                bits = max - bits;
            }
            key = (key & ~(max << startBit)) | (bits << startBit);
        }

        /// <summary>
        /// Sets one bit of a sort key.
        /// </summary>
        public static void SetSortValueBits(ref this ulong key, int bit, bool flag)
        {
            key.SetSortValueBits(bit, 1, flag ? 1 : 0);
        }
    }
}

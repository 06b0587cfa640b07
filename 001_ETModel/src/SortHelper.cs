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
    }
}

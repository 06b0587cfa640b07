using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// One reward: an item and its count.
    /// </summary>
    public class BonusInfo
    {
        public int ItemId;
        public int Count;
        public long Extra;

        public static BonusInfo Build(int itemId, int count, long extra)
        {
            return new BonusInfo { ItemId = itemId, Count = count, Extra = extra };
        }

        /// <summary>
        /// Reads flat (item, count) pairs; an odd last value is dropped.
        /// </summary>
        public static BonusInfo[] Export(int[] pairs)
        {
            var result = new BonusInfo[pairs.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Build(pairs[2 * i], pairs[2 * i + 1], 0);
            }
            return result;
        }

        /// <summary>
        /// The rewards as data ({id, num}), tagged with where they come from.
        /// </summary>
        public static DData[] Export(List<BonusInfo> bonus, string source)
        {
            var result = new DData[bonus.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new DData("id", bonus[i].ItemId, "num", bonus[i].Count, "src", source);
            }
            return result;
        }
    }
}

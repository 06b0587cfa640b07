using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Rewards gathered by item: adding an item already held adds to its count. As data, each is
    /// {id, num}.
    /// </summary>
    public class BonusInfos
    {
        private readonly Dictionary<int, long> items = new Dictionary<int, long>();

        public static BonusInfos Create()
        {
            return new BonusInfos();
        }

        public void AddToClass(int itemId, long count)
        {
            this.items[itemId] = (this.items.TryGetValue(itemId, out long held) ? held : 0) + count;
        }

        public DData[] ToArray()
        {
            var result = new List<DData>(this.items.Count);
            foreach (KeyValuePair<int, long> item in this.items)
            {
                result.Add(new DData("id", item.Key, "num", item.Value));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The rewards of flat (item, count) pairs; null gives null.
        /// </summary>
        public static DData[] ToBonus(int[] pairs)
        {
            if (pairs == null)
            {
                return null;
            }
            BonusInfos bonus = Create();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                bonus.AddToClass(pairs[i], pairs[i + 1]);
            }
            return bonus.ToArray();
        }
    }
}

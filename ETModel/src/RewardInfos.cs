/*
 * Keeps a running total of reward amounts per item id in one dictionary, so adding the same id
 * again adds to its total.
 */
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Rewards summed by item id.
    /// </summary>
    public class RewardInfos
    {
        public readonly Dictionary<int, int> Items = new Dictionary<int, int>();

        public void Add(int itemId, int num)
        {
            // A missing id counts as 0, so calling Add(5, 3) twice leaves Items[5] at 6.
            this.Items[itemId] = this.GetAmount(itemId) + num;
        }

        public int GetAmount(int itemId)
        {
            return this.Items.TryGetValue(itemId, out int num) ? num : 0;
        }
    }
}

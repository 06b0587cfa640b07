using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A custom gift theme: for a gift, the role picks what each of its custom slots gives.
    /// </summary>
    public class ThemeCustomGift : Theme
    {
        /// <summary>
        /// Gift no to (slot to the item picked).
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> Custom { get; set; } = new Dictionary<int, Dictionary<int, int>>();

        public void SetCustom(int no, int slot, int item)
        {
            if (!this.Custom.TryGetValue(no, out Dictionary<int, int> slots))
            {
                slots = new Dictionary<int, int>();
                this.Custom.Add(no, slots);
            }
            slots[slot] = item;
        }
    }
}

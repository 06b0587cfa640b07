using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A present (rank gift box) theme: each draw claims one of its slots (Bonused); a slot's
    /// reward group may be chosen before the first claim.
    /// </summary>
    public class ThemePresent : Theme
    {
        /// <summary>
        /// The reward group chosen for a slot: slot no to group id.
        /// </summary>
        public Dictionary<int, int> DrawBonus { get; set; } = new Dictionary<int, int>();

        public int TotalBonused()
        {
            return this.Bonused.Count;
        }

        public int GetDrawCount()
        {
            return this.Bonused.Count;
        }

        public void SetDrawBonus(int no, int group)
        {
            this.DrawBonus[no] = group;
        }

        public int GetDrawBonus(int no)
        {
            return this.DrawBonus.TryGetValue(no, out int group) ? group : 0;
        }
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A wish (or shape) gacha theme: ProgValue is the wish, ProgValue2 the draws since the wished
    /// hero came, ProgValue3 all draws (its rank score). The pool's dry streaks are kept by pool
    /// position + 1.
    /// </summary>
    public class ThemeWishDraw : Theme
    {
        public bool FreeDraw { get; set; }
        public int DailyDrawTimes { get; set; }
        public int LeftDrawTimes { get; set; }
        public int VipDrawTimes { get; set; }

        protected override void ClearDaily()
        {
            this.DailyDrawTimes = 0;
        }

        /// <summary>
        /// The pity count at which the hero last came, and the shortened pity after a guaranteed
        /// one (0: none).
        /// </summary>
        public int LastHeroGuardTimes { get; set; }
        public int NextGuardTimes { get; set; }

        /// <summary>
        /// The ten-draw guarantee already given in this block of ten (its pool index, 0: none).
        /// </summary>
        public int TenGuardProp { get; set; }

        public HashSet<int> FirstItemGuards { get; set; } = new HashSet<int>();
        public Dictionary<int, int> DrawTimes { get; set; } = new Dictionary<int, int>();
        public bool LastGuarantee { get; set; }

        public bool CheckFirstItemGuard(int index)
        {
            return this.FirstItemGuards.Contains(index);
        }

        public void SetFirstItemGuard(int index)
        {
            this.FirstItemGuards.Add(index);
        }

        public int GetDrawTimes(int key)
        {
            return this.DrawTimes.TryGetValue(key, out int times) ? times : 0;
        }

        public void SetDrawTimes(int key, int times)
        {
            this.DrawTimes[key] = times;
        }

        public bool GetLastGuarantee()
        {
            return this.LastGuarantee;
        }

        public void SetLastGuarantee(bool value)
        {
            this.LastGuarantee = value;
        }
    }
}

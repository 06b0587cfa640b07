namespace ETModel
{
    /// <summary>
    /// A hero gacha theme: ProgValue is the featured hero's pity count, ProgValue2 the normal pity
    /// count. Draws paid with diamonds use the daily allowance, then LeftDrawTimes, then VipDrawTimes.
    /// </summary>
    public class ThemeHeroDraw : Theme
    {
        public bool FreeDraw { get; set; }
        public int DailyDrawTimes { get; set; }
        public int LeftDrawTimes { get; set; }
        public int VipDrawTimes { get; set; }

        protected override void ClearDaily()
        {
            this.DailyDrawTimes = 0;
        }
    }
}

namespace ETModel
{
    /// <summary>
    /// The anniversary stacking game ("merge big watermelon"): the scores of a jump-map game, plus
    /// the run in play (its seed, level and prop uses) and the extra plays bought.
    /// </summary>
    public class ThemeMergeBigWatermelon : ThemeJumpMapGame
    {
        public int BuyTimes { get; set; }
        public long Seed { get; set; }
        public int RunLevel { get; set; }
        public int RunShakePropTimes { get; set; }
        public int RunBuoyancyPropTimes { get; set; }
        public int RunShakePropBuyTimes { get; set; }
        public int RunBuoyancyPropBuyTimes { get; set; }

        protected override void ClearDaily()
        {
            base.ClearDaily();
            this.BuyTimes = 0;
        }
    }
}

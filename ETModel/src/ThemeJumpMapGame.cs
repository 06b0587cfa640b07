namespace ETModel
{
    /// <summary>
    /// A jump-map mini game theme: Step is how far the role got (it opens levels 2 and 3), and
    /// each of the three levels keeps its score today, in all and at best.
    /// </summary>
    public class ThemeJumpMapGame : Theme
    {
        public int Step { get; set; }
        public int JoinTimes { get; set; }
        public int JoinTimesAll { get; set; }
        public int DailyScore1 { get; set; }
        public int DailyScore2 { get; set; }
        public int DailyScore3 { get; set; }
        public int TotalScore1 { get; set; }
        public int TotalScore2 { get; set; }
        public int TotalScore3 { get; set; }
        public int MaxScore1 { get; set; }
        public int MaxScore2 { get; set; }
        public int MaxScore3 { get; set; }

        protected override void ClearDaily()
        {
            this.JoinTimes = 0;
            this.DailyScore1 = this.DailyScore2 = this.DailyScore3 = 0;
        }
    }
}

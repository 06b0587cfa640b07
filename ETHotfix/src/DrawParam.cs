namespace ETHotfix
{
    /// <summary>
    /// The pity counters and guards of a draw, passed in and read back after it.
    /// </summary>
    public struct DrawParam
    {
        public int NormalTimes;
        public int NormalGuard;
        public int SpecialTimes;
        public int SpecialGuard;
        public int SpecialCard;
        public int MaxQuality;
        public int DimmingTimes;
        public int DimmingGuard;
        public int OrangeSSSTimes;
        public int OrangeSSSGuard;
        public int OrangeSSSProps;
        public int OrangeSSTimes;
        public int OrangeSSGuard;
        public bool AccuPurple;
        public bool TaskSpecialTenDraw;
        public int[] TaskSpecialIndexArr;

        /// <summary>
        /// What the draw's broadcast carries.
        /// </summary>
        public int Extra;
        public HornType HornType;
        public bool IsFree;

        /// <summary>
        /// The charge record of the draw: the theme, its start and what paid for it.
        /// </summary>
        public int ThemeId;
        public int Cost;
        public int CostNum;
        public long StartTime;

        public DrawParam(int normalTimes, int normalGuard, int specialTimes = 0, int specialGuard = 0, int specialCard = 0) : this()
        {
            this.NormalTimes = normalTimes;
            this.NormalGuard = normalGuard;
            this.SpecialTimes = specialTimes;
            this.SpecialGuard = specialGuard;
            this.SpecialCard = specialCard;
        }

        public void SetRecord(int themeId, int cost, int costNum, long startTime)
        {
            this.ThemeId = themeId;
            this.Cost = cost;
            this.CostNum = costNum;
            this.StartTime = startTime;
        }

        public void SetExtra(int extra, HornType hornType, bool isFree = false)
        {
            this.Extra = extra;
            this.HornType = hornType;
            this.IsFree = isFree;
        }
    }
}

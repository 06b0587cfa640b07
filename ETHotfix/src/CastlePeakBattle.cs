namespace ETHotfix
{
    /// <summary>
    /// A Castle Peak challenge being fought: both sides, their slots and power, and its outcome.
    /// </summary>
    public class CastlePeakBattle
    {
        public long Id;
        public long Attacker;
        public long Defender;
        public long AtkPower;
        public long DefPower;
        public int AtkRegion;
        public int AtkScore;
        public int DefRegion;
        public int DefScore;
        public string AtkName;
        public string DefName;
        public bool IsRobot;
        public bool IsWin;
    }
}

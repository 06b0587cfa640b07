namespace ETModel
{
    /// <summary>
    /// A role's anniversary game theme: its camp, the boss battles used today, the boss stage
    /// beaten and the damage dealt to the boss.
    /// </summary>
    public class AnniversaryGame : Theme
    {
        public const int DailyBattles = 3;

        public int Camp { get; set; }
        public int BattleUse { get; set; }
        public int BossStep { get; set; }
        public long BossDamage { get; set; }

        public int GetMaxTimes()
        {
            return DailyBattles;
        }
    }
}

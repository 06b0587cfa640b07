namespace ETModel
{
    /// <summary>
    /// A boss relay theme: the role's teams fight its boss in turn; ProgValue counts the battles
    /// fought today, BuyTimes the extra battles bought today, ProgValue2 is the best damage.
    /// </summary>
    public class BossRelayBattle : Theme
    {
        public int BuyTimes { get; set; }

        protected override void ClearDaily()
        {
            this.ProgValue = 0;
            this.BuyTimes = 0;
        }
    }
}

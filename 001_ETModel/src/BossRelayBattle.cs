namespace ETModel
{
    /// <summary>
    /// A boss relay theme: the role's teams fight its boss in turn; BuyTimes are extra battles bought.
    /// </summary>
    public class BossRelayBattle : Theme
    {
        public int BuyTimes { get; set; }
    }
}

namespace ETModel
{
    /// <summary>
    /// The legion merchant's gift on sale (a LegionBargainConfig id), its price, and the
    /// members' bargaining on it.
    /// </summary>
    public class BargainInfo
    {
        public int GiftId;
        public int BuyCost;
        public DData BargainData = new DData();
    }
}

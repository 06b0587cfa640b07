namespace ETHotfix
{
    /// <summary>
    /// A spring exchange row: CostItems[i] × CostNums[i] exchanged for its Bonus.
    /// </summary>
    public class SpringExchangeConfig : ThemeConfig
    {
        public int[] CostItems { get; protected set; }
        public int[] CostNums { get; protected set; }
    }
}

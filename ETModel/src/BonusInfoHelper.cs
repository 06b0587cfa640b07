namespace ETModel
{
    public static class BonusInfoHelper
    {
        /// <summary>
        /// Flat (item, count) pairs as rewards.
        /// </summary>
        public static BonusInfo[] Export(this int[] pairs)
        {
            return BonusInfo.Export(pairs);
        }
    }
}

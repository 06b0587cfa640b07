/*
 * Collects the daily-charge shop rows whose ActivityId equals the shop's Id, keyed by row Id. It
 * builds a new dictionary on each call, so callers may change it freely.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class ActivityShopHelper
    {
        /// <summary>
        /// The shop's entries by their id.
        /// </summary>
        public static Dictionary<int, IConfig> GetConfigs(this ActivityShop shop)
        {
            var configs = new Dictionary<int, IConfig>();
            foreach (ActivityDailyChargeShopConfig config in ActivityDailyChargeShopConfigCategory.Instance.Values)
            {
                // Rows of other activities are skipped, and a shop with no rows gets an empty
                // dictionary.
                if (config.ActivityId == shop.Id)
                {
                    configs.Add(config.Id, config);
                }
            }
            return configs;
        }
    }
}

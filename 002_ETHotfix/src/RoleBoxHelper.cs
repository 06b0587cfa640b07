using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class RoleBoxHelper
    {
        /// <summary>
        /// Fills weights in step with the box's items. A big prize still on cooldown in the role's
        /// box record weighs 0; with consume the next opens count down its cooldown.
        /// isLimitedBigPrize tells whether the box has a big prize with a limit.
        /// </summary>
        public static void GetRandomBoxWeights(this Role role, List<BoxItemConfig> items, List<int> weights, ref bool isLimitedBigPrize, bool consume, int nextTimes)
        {
            weights.Clear();
            isLimitedBigPrize = false;
            DData record = role.DrawInfo.BoxRandomRecord;
            foreach (BoxItemConfig item in items)
            {
                if (item.RandomLimit == 0)
                {
                    weights.Add(item.Weight);
                    continue;
                }

                isLimitedBigPrize = true;
                string key = item.RandomRecordId.ToString();
                int left = record.QueryInt(key);
                weights.Add(left > 0 ? 0 : item.Weight);
                if (consume && left > 0)
                {
                    record.SetInt(key, System.Math.Max(0, left - nextTimes));
                }
            }
        }
    }
}

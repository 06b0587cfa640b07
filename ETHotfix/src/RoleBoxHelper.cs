using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class RoleBoxHelper
    {
        /// <summary>
        /// Opens num of the box: each open picks its Count items by weight (a big prize then
        /// waits its RandomLimit opens) and gives them; gift is what came, item to count.
        /// </summary>
        public static void UseBox(this Role role, int boxId, int num, string src, out Dictionary<int, int> gift)
        {
            gift = new Dictionary<int, int>();
            BoxConfig box = BoxConfigCategory.Instance.GetConfig(boxId);
            if (box == null || num <= 0)
            {
                role.LogError($"no box {boxId} to open {num} of ({src})");
                return;
            }
            List<BoxItemConfig> items = box.GetItems();
            var weights = new List<int>();
            bool isLimitedBigPrize = false;
            for (int opened = 0; opened < num; opened++)
            {
                role.GetRandomBoxWeights(items, weights, ref isLimitedBigPrize, true, 1);
                foreach (KeyValuePair<int, int> pick in RandomX.I.SelectMulti(weights, System.Math.Max(1, box.Count)) ?? new Dictionary<int, int>())
                {
                    BoxItemConfig item = items[pick.Key];
                    gift[item.ClassId] = gift.GetValueOrDefault(item.ClassId) + item.Amount * pick.Value;
                    if (item.RandomLimit != 0)
                    {
                        role.DrawInfo.BoxRandomRecord.SetInt(item.RandomRecordId.ToString(), item.RandomLimit);
                    }
                }
            }
            foreach (KeyValuePair<int, int> item in gift)
            {
                role.GiveBonus(item.Key, item.Value, src);
            }
        }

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

/*
 * Groups anniversary game targets by Group and sorts each group by No ascending, once in
 * OnInitialized. GetConfigs returns the stored list itself, so callers share it, and returns null
 * for an unknown group. GetConfig searches that list for a matching No. Instance is published in
 * EndInit after the base end step.
 */
using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// AnniversaryGameTarget.xlsx
    /// </summary>
    [ETModel.Config(1073742080)]
    public class AnniversaryGameTargetConfigCategory : ETModel.ACategory<AnniversaryGameTargetConfig>
    {
        private Dictionary<int, List<AnniversaryGameTargetConfig>> m_Groups;

        public static AnniversaryGameTargetConfigCategory Instance;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            m_Groups = new Dictionary<int, List<AnniversaryGameTargetConfig>>();

            dict.Foreach((key, value) => 
            {
                if (!m_Groups.TryGetValue(value.Group, out List<AnniversaryGameTargetConfig> list))
                {
                    m_Groups.Add(value.Group, list = new List<AnniversaryGameTargetConfig>());
                }

                list.Add(value);

                return false;
            });

            foreach (var item in m_Groups.Values)
            {
                // Sorting by No puts each group in ascending target order; List.Sort is unstable,
                // so rows with equal No keep no fixed order.
                item.Sort((AnniversaryGameTargetConfig a, AnniversaryGameTargetConfig b) => 
                {
                    return a.No.CompareTo(b.No);
                });
            }
        }

        public List<AnniversaryGameTargetConfig> GetConfigs(int group)
        {
            if (!m_Groups.TryGetValue(group, out List<AnniversaryGameTargetConfig> list))
            {
                return null;
            }

            return list;
        }

        public AnniversaryGameTargetConfig GetConfig(int group, int no)
        {
            // Null for an unknown group, and also for a No that is not in the group.
            List<AnniversaryGameTargetConfig> list = GetConfigs(group);
            if (list == null)
            {
                return null;
            }

            // 每组配置数量很少，直接遍历查找
            foreach (var item in list)
            {
                if (item.No == no)
                {
                    return item;
                }
            }

            return null;
        }

        public override System.Type ConfigType { get { return typeof(AnniversaryGameTargetConfig); } }
        public override string ConfigFile { get { return "Theme/AnniversaryGameTargetConfig"; } }

        public override void EndInit()
        {
            base.EndInit();

            Instance = this;
        }
    }
}

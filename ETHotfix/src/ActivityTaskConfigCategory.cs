/*
 * Groups activity task configs by their Group value and records, for each group, the smallest and
 * largest config key seen. OnInitialized builds both maps once from the base dict, and every group
 * getter reads those maps, so they are only filled after initialization. The bounds getters index
 * the dictionary directly and throw KeyNotFoundException for a group that has no tasks, while
 * GetTasks(int) goes through GetValue instead. ActivityTaskConfig splits the bonus list built by
 * its base into a basic entry at index 0 and the remaining entries as VIP bonuses.
 */
using ETModel;
using System.Collections.Generic;

namespace ETHotfix
{
    public abstract class ActivityTaskConfigCategory : ETModel.ACategory<ActivityTaskConfig>
    {
        // 对应 Group 的任务Id集合
        protected Dictionary<int, List<ActivityTaskConfig>> m_Group2List;
        // 对应 Group 的 task Id上下界
        protected Dictionary<int, int[]> m_Group2Bounds;

        /// <summary>
        /// Counts distinct groups; it is not a group id.
        /// </summary>
        public int Group => m_Group2List.Count;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            m_Group2List = new Dictionary<int, List<ActivityTaskConfig>>();
            m_Group2Bounds = new Dictionary<int, int[]>();

            foreach (var kv in dict)
            {
                var group = kv.Value.Group;
                if (!m_Group2List.TryGetValue(group, out List<ActivityTaskConfig> list))
                {
                    list = new List<ActivityTaskConfig>();
                    m_Group2List.Add(group, list);
                    // Each new group gets a two-slot array, lower bound in slot 0 and upper bound
                    // in slot 1, both starting at 0.
                    m_Group2Bounds.Add(group, new int[2]);
                }

                list.Add(kv.Value);
                var bounds = m_Group2Bounds[group];
                // A zero lower bound is read as unset, so the first key of a group always lands
                // there. Example for keys 3, 1, 7 in one group: after 3 the bounds are 3..3, after
                // 1 they are 1..3, after 7 they are 1..7.
                if (bounds[0] == 0 || bounds[0] > kv.Key)
                {
                    bounds[0] = kv.Key;
                }
                if (bounds[1] < kv.Key)
                {
                    bounds[1] = kv.Key;
                }
            }
        }


        /// <summary>
        /// 获取全部的活动任务
        /// </summary>
        public Dictionary<int, ActivityTaskConfig> GetTasks()
        {
            return dict;
        }

        /// <summary>
        /// 获取按组存储的活动任务
        /// </summary>
        public Dictionary<int, List<ActivityTaskConfig>> GetGroupTasks()
        {
            return m_Group2List;
        }

        public IEnumerable<int> GetGroups()
        {
            return m_Group2List.Keys;
        }

        /// <summary>
        /// 获取某组的活动任务
        /// </summary>
        public List<ActivityTaskConfig> GetTasks(int group)
        {
            return m_Group2List.GetValue(group);
        }

        /// <summary>
        /// 是否存在目标组
        /// </summary>
        public bool HasGroup(int group)
        {
            return m_Group2List.ContainsKey(group);
        }

        /// <summary>
        /// 取最后一个
        /// </summary>
        public ActivityTaskConfig GetLast()
        {
            // Indexes dict by MaxId, so it throws KeyNotFoundException if that id has no entry.
            return dict[MaxId];
        }

        /// <summary>
        /// 某类型中的最大Id配置
        /// </summary>
        public int GetUpper(int group)
        {
            return m_Group2Bounds[group][1];
        }

        /// <summary>
        /// 某类型中的最小Id配置
        /// </summary>
        public int GetLower(int group)
        {
            return m_Group2Bounds[group][0];
        }

        /// <summary>
        /// 某类型中的Id配置范围
        /// </summary>
        public (int, int) GetBounds(int group)
        {
            // Gives the same pair as GetLower and GetUpper with one lookup; an unknown group
            // throws.
            var array = m_Group2Bounds[group];
            return (array[0], array[1]);
        }
    }


    public class ActivityTaskConfig : ETModel.IConfig
    {
        // 会动态修改的直接生效属性

        /// <summary>
        /// 编号
        /// </summary>
        public virtual int No { get; protected set; }
        /// <summary>
        /// 组Id
        /// </summary>
        public virtual int Group { get; protected set; }
        /// <summary>
        /// 活动任务Id字段.
        /// </summary>
        public virtual int TaskId { get; protected set; }
        /// <summary>
        /// 活动任务参数字段.
        /// </summary>
        public virtual int TaskArg { get; protected set; }
        /// <summary>
        /// 活动任务完成条件
        /// </summary>
        public virtual int Cond { get; protected set; }
        /// <summary>
        /// 是否免费字段.
        /// </summary>
        public virtual bool IsFree { get; protected set; }
        /// <summary>
        /// 活动任务描述
        /// </summary>
        public virtual string Desc { get; protected set; }
        /// <summary>
        /// 是否展示
        /// </summary>
        public virtual bool Effect { get; protected set; }


        // 仅初始化时生效的属性
        protected List<ETModel.BonusInfo> m_VipBonusList;


        /// <summary>
        /// Looks the task up in TaskPoolConfigCategory on every read; nothing is cached here.
        /// </summary>
        public TaskPoolConfig Task => TaskPoolConfigCategory.Instance.Get(TaskId);

        /// <summary>
        /// 构建基础配置和高级配置的奖励信息，高级配置从第二个索引开始
        /// </summary>
        protected override void BuildBonus()
        {
            base.BuildBonus(); // 先调用基础的BuildBonus构建全部奖励信息

            if (!m_HasBonus)
            {
                return;
            }

            // With a single entry there are no VIP bonuses and m_VipBonusList is left as it was.
            // Example: four entries give a VIP list of entries 1 to 3, taken as a new list by
            // GetRange.
            if (m_BonusList.Count > 1) // 基础配置 + n个高级配置
            {
                m_VipBonusList = m_BonusList.GetRange(1, m_BonusList.Count - 1);
            }
        }

        /// <summary>
        /// 基础配置，无门槛领取
        /// </summary>
        public ETModel.BonusInfo GetBasicBonusInfo()
        {
            Initialize();
            // Index 0 is the basic bonus; if the base built no entries this indexer throws
            // ArgumentOutOfRangeException.
            return m_BonusList[0];
        }

        /// <summary>
        /// 高级配置，根据vip等级享有的领取值
        /// </summary>
        public List<ETModel.BonusInfo> GetVipBonusInfos()
        {
            Initialize();
            // Can be null when the row has no bonus or only one bonus entry.
            return m_VipBonusList;
        }
    }
}

/*
 * Holds one row of the anniversary game target table: group, target number, score and a flat
 * reward array, each read on first access through Initialize. Once initialized, the reward array
 * is turned into a list of BonusInfo values kept in BonusInfos.
 */
using System.Collections.Generic;

namespace ETHotfix
{
    public class AnniversaryGameTargetConfig : ETModel.IConfig
    {
        protected int m_Group;
        protected int m_No;
        protected int m_Score;
        protected int[] m_Reward;

        public List<ETModel.BonusInfo> BonusInfos { get; private set; }

        public AnniversaryGameTargetConfig()
        {
            // Bonuses come from Reward in OnInitialized rather than from the base bonus build.
            m_HasBonus = false;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            BonusInfos = new List<ETModel.BonusInfo>();

            int[] rewards = Reward;
            // Reward is read as consecutive pairs. Example: [101, 5, 102, 10] gives Build(101, 5,
            // 0) and Build(102, 10, 0); a trailing odd element is ignored.
            for (int i = 0; i + 1 < rewards.Length; i += 2)
            {
                BonusInfos.Add(ETModel.BonusInfo.Build(rewards[i], rewards[i + 1], 0));
            }
        }

        /// <summary>
        /// 成绩组
        /// </summary>		
        public int Group
        {
            get
            {
                Initialize();
                return m_Group;
            }
            protected set { m_Group = value; }
        }
        
        /// <summary>
        /// 目标No
        /// </summary>		
        public int No
        {
            get
            {
                Initialize();
                return m_No;
            }
            protected set { m_No = value; }
        }
        
        /// <summary>
        /// 目标分数
        /// </summary>		
        public int Score
        {
            get
            {
                Initialize();
                return m_Score;
            }
            protected set { m_Score = value; }
        }
        
        /// <summary>
        /// 奖励
        /// </summary>		
        public int[] Reward
        {
            get
            {
                Initialize();
                return m_Reward;
            }
            protected set { m_Reward = value; }
        }

        /// <summary>
        /// Returns false if already done; otherwise fills the four columns through the setters and
        /// returns base.Initialize().
        /// </summary>
        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            Group = QueryInt("Group");
            No = QueryInt("No");
            Score = QueryInt("Score");
            Reward = QueryIntArrayS("Reward");
            return base.Initialize();
        }
    }
}

/*
 * Holds the castle training camp draw rows. After loading, it splits them into a low pool and a
 * high pool, each with its summed weight, so a draw can pick a row by weight from the list
 * GetConfig returns. Each row may carry one prize, which GetFirstBonus turns into a BonusInfo.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A prize of the castle training camp draw, in the low or the high pool.
    /// </summary>
    public class CastleTrainCampDrawConfig : IConfig
    {
        public bool IsLow { get; protected set; }
        public int Weight { get; protected set; }
        public bool IsGrandPrize { get; protected set; }
        public int BonusId1 { get; protected set; }
        public int BonusNum1 { get; protected set; }

        public CastleTrainCampDrawConfig()
        {
            m_HasBonus = false;
        }

        /// <summary>
        /// The prize, or null when the row gives nothing.
        /// </summary>
        public BonusInfo GetFirstBonus()
        {
            // Only a positive BonusId1 counts as a prize; zero or a negative id gives null.
            return BonusId1 > 0 ? BonusInfo.Build(BonusId1, BonusNum1, 0) : null;
        }
    }

    [Config]
    public class CastleTrainCampDrawConfigCategory : ACategory<CastleTrainCampDrawConfig>
    {
        public static CastleTrainCampDrawConfigCategory Instance;

        private List<CastleTrainCampDrawConfig> m_Low;
        private List<CastleTrainCampDrawConfig> m_High;

        public int LowTotalWeight { get; private set; }
        public int HighTotalWeight { get; private set; }

        /// <summary>
        /// Runs once the rows are in dict. Both lists and both totals are rebuilt from scratch, so
        /// running it again does not double the weights.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Low = new List<CastleTrainCampDrawConfig>();
            m_High = new List<CastleTrainCampDrawConfig>();
            LowTotalWeight = HighTotalWeight = 0;
            foreach (CastleTrainCampDrawConfig config in dict.Values)
            {
                // Any row with IsLow false goes to the high pool. For example, low rows of weight
                // 10 and 30 give a LowTotalWeight of 40.
                if (config.IsLow)
                {
                    m_Low.Add(config);
                    LowTotalWeight += config.Weight;
                }
                else
                {
                    m_High.Add(config);
                    HighTotalWeight += config.Weight;
                }
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, and changes made to it are not reflected in
        /// the weight totals.
        /// </summary>
        public List<CastleTrainCampDrawConfig> GetConfig(bool isLow)
        {
            return isLow ? m_Low : m_High;
        }

        public override System.Type ConfigType => typeof(CastleTrainCampDrawConfig);
        public override string ConfigFile => "Draw/CastleTrainCampDrawConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// Harvest per minute of a train camp seat: seat No in the rooms of a Service.
    /// </summary>
    public class CastleTrainCampHarvestConfig : ETModel.IConfig
    {
        protected int m_Service;
        protected int m_No;
        protected Fix64 m_Score;
        protected Fix64 m_Fruit;

        public CastleTrainCampHarvestConfig()
        {
            m_HasBonus = false;
        }

        public int Service
        {
            get
            {
                Initialize();
                return m_Service;
            }
        }

        public int No
        {
            get
            {
                Initialize();
                return m_No;
            }
        }

        /// <summary>
        /// 每分钟积分
        /// </summary>
        public Fix64 Score
        {
            get
            {
                Initialize();
                return m_Score;
            }
        }

        /// <summary>
        /// 每分钟果实（经验）
        /// </summary>
        public Fix64 Fruit
        {
            get
            {
                Initialize();
                return m_Fruit;
            }
        }

        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            m_Service = QueryInt("Service");
            m_No = QueryInt("No");
            m_Score = QueryFix64("Score");
            m_Fruit = QueryFix64("Fruit");
            return base.Initialize();
        }
    }
}

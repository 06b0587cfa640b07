namespace ETHotfix
{
    /// <summary>
    /// Harvest per minute of a train camp seat: seat No in the rooms of a Service.
    /// </summary>
    public class CastleTrainCampHarvestConfig : ETModel.IConfig
    {
        public int Service { get; protected set; }
        public int No { get; protected set; }

        /// <summary>
        /// 每分钟积分
        /// </summary>
        public Fix64 Score { get; protected set; }

        /// <summary>
        /// 每分钟果实（经验）
        /// </summary>
        public Fix64 Fruit { get; protected set; }

        public CastleTrainCampHarvestConfig()
        {
            m_HasBonus = false;
        }
    }
}

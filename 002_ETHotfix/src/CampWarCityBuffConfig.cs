namespace ETHotfix
{
    /// <summary>
    /// A buff of a held faction war city: BuffType 1 while held, 2 only while surrounded;
    /// TargetType 1 or 2; AttrKeys[i] raised by AttrValues[i].
    /// </summary>
    public class CampWarCityBuffConfig : ETModel.IConfig
    {
        protected int m_BuffType;
        protected int m_TargetType;
        protected string[] m_AttrKeys;
        protected int[] m_AttrValues;

        public CampWarCityBuffConfig()
        {
            m_HasBonus = false;
        }

        public int BuffType
        {
            get
            {
                Initialize();
                return m_BuffType;
            }
        }

        public int TargetType
        {
            get
            {
                Initialize();
                return m_TargetType;
            }
        }

        public string[] AttrKeys
        {
            get
            {
                Initialize();
                return m_AttrKeys;
            }
        }

        public int[] AttrValues
        {
            get
            {
                Initialize();
                return m_AttrValues;
            }
        }

        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            m_BuffType = QueryInt("BuffType");
            m_TargetType = QueryInt("TargetType");
            m_AttrKeys = QueryStringArray("AttrKeys");
            m_AttrValues = QueryIntArrayS("AttrValues");
            return base.Initialize();
        }
    }
}

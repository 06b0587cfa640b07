namespace ETHotfix
{
    /// <summary>
    /// A god-fall service (Id) and the range of cross server ids it takes in.
    /// </summary>
    public class GodFallServiceConfig : ETModel.IConfig
    {
        protected int m_CrossServerMin;
        protected int m_CrossServerMax;

        public GodFallServiceConfig()
        {
            m_HasBonus = false;
        }

        public int CrossServerMin
        {
            get
            {
                Initialize();
                return m_CrossServerMin;
            }
        }

        public int CrossServerMax
        {
            get
            {
                Initialize();
                return m_CrossServerMax;
            }
        }

        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            m_CrossServerMin = QueryInt("CrossServerMin");
            m_CrossServerMax = QueryInt("CrossServerMax");
            return base.Initialize();
        }
    }
}

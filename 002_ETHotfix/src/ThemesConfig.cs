namespace ETHotfix
{
    /// <summary>
    /// One theme (activity).
    /// </summary>
    public class ThemesConfig : ETModel.IConfig
    {
        protected int m_Duration;

        public ThemesConfig()
        {
            m_HasBonus = false;
        }

        /// <summary>
        /// 活动持续天数
        /// </summary>
        public int Duration
        {
            get
            {
                Initialize();
                return m_Duration;
            }
        }

        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            m_Duration = QueryInt("Duration");
            return base.Initialize();
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// A city of the faction war map: whether it is a faction's base, and the cities next to it.
    /// </summary>
    public class CampWarCityConfig : ETModel.IConfig
    {
        protected bool m_IsBase;
        protected int[] m_Neighbors;

        public CampWarCityConfig()
        {
            m_HasBonus = false;
        }

        public bool IsBase
        {
            get
            {
                Initialize();
                return m_IsBase;
            }
        }

        public int[] Neighbors
        {
            get
            {
                Initialize();
                return m_Neighbors;
            }
        }

        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            m_IsBase = QueryBoolean("IsBase");
            m_Neighbors = QueryIntArrayS("Neighbors");
            return base.Initialize();
        }

        /// <summary>
        /// An unknown city is not a base.
        /// </summary>
        public static bool IsBaseCity(int cityId)
        {
            var config = CampWarCityConfigCategory.Instance.Get(cityId);
            return config != null && config.IsBase;
        }

        /// <summary>
        /// Null for an unknown city.
        /// </summary>
        public static int[] GetNeighborIds(int cityId)
        {
            return CampWarCityConfigCategory.Instance.Get(cityId)?.Neighbors;
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// A city of the faction war map: whether it is a faction's base, and the cities next to it.
    /// </summary>
    public class CampWarCityConfig : ETModel.IConfig
    {
        public bool IsBase { get; protected set; }
        public int[] Neighbors { get; protected set; }

        public CampWarCityConfig()
        {
            m_HasBonus = false;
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

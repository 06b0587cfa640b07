namespace ETHotfix
{
    /// <summary>
    /// A buff of a held faction war city: BuffType 1 while held, 2 only while surrounded;
    /// TargetType 1 or 2; AttrKeys[i] raised by AttrValues[i].
    /// </summary>
    public class CampWarCityBuffConfig : ETModel.IConfig
    {
        public int BuffType { get; protected set; }
        public int TargetType { get; protected set; }
        public string[] AttrKeys { get; protected set; }
        public int[] AttrValues { get; protected set; }

        public CampWarCityBuffConfig()
        {
            m_HasBonus = false;
        }
    }
}

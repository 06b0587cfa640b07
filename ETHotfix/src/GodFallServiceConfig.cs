namespace ETHotfix
{
    /// <summary>
    /// A god-fall service (Id) and the range of cross server ids it takes in.
    /// </summary>
    public class GodFallServiceConfig : ETModel.IConfig
    {
        public int CrossServerMin { get; protected set; }
        public int CrossServerMax { get; protected set; }

        public GodFallServiceConfig()
        {
            m_HasBonus = false;
        }
    }
}

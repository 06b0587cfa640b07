using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A red packet: its Id is the packet item that sending uses up; it holds Num of ItemId, split
    /// into one of its Shares counts; RandomKeys are the greetings one is picked from.
    /// </summary>
    public class RedPacketConfig : IConfig
    {
        public string[] RandomKeys { get; protected set; }
        public int ItemId { get; protected set; }
        public int Num { get; protected set; }
        public int[] Shares { get; protected set; }

        public RedPacketConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class RedPacketConfigCategory : ACategory<RedPacketConfig>
    {
        public static RedPacketConfigCategory Instance;

        public override System.Type ConfigType => typeof(RedPacketConfig);
        public override string ConfigFile => "Theme/RedPacketConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

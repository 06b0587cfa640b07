using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A throne: its quality, the attribute power one level or star of it gives, and the throne
    /// level each unit slot opens at (SlotLevels[slot]).
    /// </summary>
    public class ThroneConfig : IConfig
    {
        public int Quality { get; protected set; }
        public int Attr { get; protected set; }
        public int[] SlotLevels { get; protected set; }

        public ThroneConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ThroneConfigCategory : ACategory<ThroneConfig>
    {
        public static ThroneConfigCategory Instance;

        public override string ConfigFile => "ThroneConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A reward group of a present theme: Num of ItemId. Loaded through ThemesConfig.GetCategory2.
    /// </summary>
    public class ThemePresentGroupConfig : IConfig
    {
        public int ItemId { get; protected set; }
        public int Num { get; protected set; }

        public ThemePresentGroupConfig()
        {
            m_HasBonus = false;
        }
    }

    public class ThemePresentGroupConfigCategory : ACategory<ThemePresentGroupConfig>
    {
        public ThemePresentGroupConfig GetConfig(int group)
        {
            return this.Get(group);
        }

        public override System.Type ConfigType => typeof(ThemePresentGroupConfig);
        public override string ConfigFile => "Theme/ThemePresentGroupConfig";
    }
}

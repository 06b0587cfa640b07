using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A team a theme's battles use: the role's team Id, of type TeamType, in Id order.
    /// </summary>
    public class RoleTeamConfig : IConfig
    {
        public int Theme { get; protected set; }
        public TeamType TeamType { get; protected set; }

        public RoleTeamConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class RoleTeamConfigCategory : ACategory<RoleTeamConfig>
    {
        public static RoleTeamConfigCategory Instance;

        public List<RoleTeamConfig> GetConfigsByTheme(int themeId)
        {
            return dict.Values.Where(c => c.Theme == themeId).OrderBy(c => c.Id).ToList();
        }

        public override System.Type ConfigType => typeof(RoleTeamConfig);
        public override string ConfigFile => "Theme/RoleTeamConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

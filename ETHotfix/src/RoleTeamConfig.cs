using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A role team id that a theme's battles use or that is not a TeamType itself: the theme it
    /// belongs to and the team type it counts as.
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

        /// <summary>
        /// The theme's teams, in Id order.
        /// </summary>
        public List<RoleTeamConfig> GetConfigsByTheme(int themeId)
        {
            return dict.Values.Where(c => c.Theme == themeId).OrderBy(c => c.Id).ToList();
        }

        /// <summary>
        /// The row of the team id, null when it has none.
        /// </summary>
        public RoleTeamConfig GetConfig(int id)
        {
            return Get(id);
        }

        public override string ConfigFile => "Theme/RoleTeamConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A team id that is not a TeamType (a theme's own team) and the team type it counts as.
    /// </summary>
    public class RoleTeamConfig : IConfig
    {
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
        /// The row of the team id, null when it has none.
        /// </summary>
        public RoleTeamConfig GetConfig(int id)
        {
            return Get(id);
        }

        public override string ConfigFile => "RoleTeamConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

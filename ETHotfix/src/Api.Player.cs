using ETModel;

namespace ETHotfix
{
    public static partial class Api
    {
        /// <summary>
        /// A role's data from its home server (this one).
        /// </summary>
        public static class Player
        {
            /// <summary>
            /// The team document of the role's team, with its dist; null when there is no such role.
            /// </summary>
            public static ETTask<DData> GetTeamAsync(long actorId, TeamType teamType)
            {
                return SingleComponent<PlayerComponent>.Instance.GetPlayerTeam(actorId, teamType);
            }

            public static ETTask<DData> GetTeamAsync(string guid, TeamType teamType)
            {
                return GetTeamAsync(guid.UID(), teamType);
            }
        }
    }
}

using ETModel;

namespace ETHotfix
{
    public static class PlayerComponentSystem
    {
        /// <summary>
        /// The team document of a role's team with the role's dist, the role loaded when it is not
        /// in memory; null when there is no such role.
        /// </summary>
        public static async ETTask<DData> GetPlayerTeam(this PlayerComponent self, long actorId, TeamType teamType)
        {
            Player player = await self.GetOrLoad(actorId);
            if (player == null)
            {
                return null;
            }
            DData team = player.GetTeamDb(teamType);
            team.SetInt(DK.Role.Dist, player.Role.Figure.DistId);
            return team;
        }
    }
}

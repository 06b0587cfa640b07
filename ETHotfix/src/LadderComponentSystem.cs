using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The ladder's load and save. An empty ladder is filled with robots (first place first),
    /// each with a team of the first heroes of the unit table, on the rank board as well.
    /// </summary>
    public static class LadderComponentSystem
    {
        public const int RobotCount = 10;
        public const int RobotHeroes = 5;

        public static async ETTask Init(this LadderComponent self)
        {
            self.Ranks = await Redis.COMMON.LoadDDataAsync(self.HASH_KEY);
            self.Teams = await Redis.COMMON.LoadDDataAsync(self.TEAM_HASH_KEY);
            if (self.Ranks.Count > 0)
            {
                return;
            }
            List<int> heroes = UnitConfigCategory.Instance.Values.Where(u => u.IsHero).Take(RobotHeroes).Select(u => u.Id).ToList();
            for (int place = 1; place <= RobotCount; place++)
            {
                long id = IdGenerater.GenerateId(0);
                string guid = id.UID();
                self.Ranks[guid] = place;
                self.Teams[guid] = PlayerExtension.GetTeamDb(BattleHelper.GetRobotName(id), guid, heroes);
                await Api.Rank.InsertAsync(LadderComponent.RankType, 0, 0, guid, RobotCount + 1 - place);
            }
            await Redis.COMMON.SaveDDataAsync(self.HASH_KEY, self.Ranks);
            await Redis.COMMON.SaveDDataAsync(self.TEAM_HASH_KEY, self.Teams);
        }

        /// <summary>
        /// Writes the ladder back to Redis and lets it go.
        /// </summary>
        public static async ETTask Unload(this LadderComponent self)
        {
            if (self.Ranks == null)
            {
                return;
            }
            await Redis.COMMON.SaveDDataAsync(self.HASH_KEY, self.Ranks);
            await Redis.COMMON.SaveDDataAsync(self.TEAM_HASH_KEY, self.Teams);
            self.Ranks = null;
            self.Teams = null;
        }
    }
}

using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The recruitment pools (quality to unit ids) of DrawHelper. Without the leader unlocked only
    /// guard units can be drawn.
    /// </summary>
    public static class PlayerExtension
    {
        /// <summary>
        /// Every race's pool for race None, else the race's own.
        /// </summary>
        public static Dictionary<int, List<int>> GetDrawPool(bool isUnlockLeader, UnitRace race)
        {
            DrawHelper helper = DrawHelper.Instance;
            if (race == UnitRace.None)
            {
                return isUnlockLeader ? helper.Configs : helper.GuardConfigs;
            }
            return (isUnlockLeader ? helper.RaceConfigs : helper.RaceGuardConfigs).GetValue((int)race);
        }

        public static Dictionary<int, List<int>> GetDimmingDrawPool(bool isUnlockLeader)
        {
            return isUnlockLeader ? DrawHelper.Instance.DimmingConfigs : DrawHelper.Instance.GuardDimmingConfigs;
        }

        /// <summary>
        /// The units of a quality that a soul stone of the race (0 for every race) gives; orange
        /// ones only of the given kind.
        /// </summary>
        public static List<int> GetSoulStonePool(bool isUnlockLeader, int quality, int childType, ExDrawType exDrawType = ExDrawType.None)
        {
            List<int> pool = GetDrawPool(isUnlockLeader, (UnitRace)childType)?.GetValue(quality);
            if (pool == null || !quality.IsQualityGreaterOrEqual(Quality.Orange))
            {
                return pool;
            }
            return pool.FindAll(id => UnitConfigCategory.Instance.Get(id).GetUnitExDrawType() == exDrawType);
        }
    
        /// <summary>
        /// The team document of a role's team for battle ({"Name", "team": {"Power", "units"}}):
        /// the team of the type, or the role's first nine heroes when it has set none. Each unit's
        /// power is its health plus ten times its attack, over ten; the PvP defense team's power is
        /// the role's PvP power.
        /// </summary>
        public static DData GetTeamDb(this Player player, TeamType teamType)
        {
            Role role = player.Role;
            List<int> heroes = role.GetTeam((int)teamType)?.Heroes ?? role.UnitContainer.Heroes.GetRange(0, System.Math.Min(9, role.UnitContainer.Heroes.Count));
            var units = new List<DData>();
            long power = 0;
            for (int i = 0; i < heroes.Count && i < 9; i++)
            {
                UnitConfig config = UnitConfigCategory.Instance.Get(heroes[i]);
                if (config == null)
                {
                    continue;
                }
                units.Add(new DData("id", heroes[i], "lv", 1, "slot", i + 1));
                power += (config.Hp + (config.Atk * 10).int_value) / 10;
            }
            if (teamType == TeamType.CountryPvpDefense)
            {
                role.Figure.PvpPower = power;
            }
            return new DData("Name", role.Name, "Guid", role.Guid, "team", new DData("Power", power, "units", units));
        }

        /// <summary>
        /// Sounds the server's horn for a cross-server dan win streak of 3, and of each 5 wins
        /// after.
        /// </summary>
        public static void HornZoneDan(this Player player, int winStreak)
        {
            if (winStreak == 3 || (winStreak > 3 && winStreak % 5 == 0))
            {
                SingleComponent<PlayerComponent>.Instance.ServerHorn((int)HornType.ZoneDanWin, new object[] { player.Name, winStreak });
            }
        }

        /// <summary>
        /// Gives the player a battle to fight: its seed and the enemy's team document.
        /// </summary>
        public static void AddBattle(this Player player, BattleType battleType, long seed, DData enemy)
        {
            player.Battles[(int)battleType] = new DData("seed", seed, "enemy", enemy);
        }

        public static DData GetBattle(this Player player, BattleType battleType)
        {
            return player.Battles.TryGetValue((int)battleType, out DData battle) ? battle : null;
        }

        public static long GetBattleSeed(this Player player, BattleType battleType)
        {
            return player.GetBattle(battleType)?.QueryLong("seed") ?? 0;
        }

        public static DData GetBattleEnemy(this Player player, BattleType battleType)
        {
            return player.GetBattle(battleType)?.QueryData("enemy");
        }

        public static void RemoveBattle(this Player player, BattleType battleType)
        {
            player.Battles.Remove((int)battleType);
        }
    }
}

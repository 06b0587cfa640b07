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
            DData team = GetTeamDb(role.Name, role.Guid, heroes);
            if (teamType == TeamType.CountryPvpDefense)
            {
                role.Figure.PvpPower = team.QueryData("team").QueryLong("Power");
            }
            return team;
        }

        /// <summary>
        /// The team document of the heroes (unit ids by slot) under the name and guid.
        /// </summary>
        public static DData GetTeamDb(string name, string guid, List<int> heroes)
        {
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
            return new DData("Name", name, "Guid", guid, "team", new DData("Power", power, "units", units));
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

        /// <summary>
        /// Gives the player a battle that its team of the type fights (the enemy comes from the
        /// battle's theme config); a battle once is gone when fought.
        /// </summary>
        public static void AddBattle(this Player player, BattleType battleType, long seed, TeamType teamType, bool once = false)
        {
            player.Battles[(int)battleType] = new DData("seed", seed, "teamType", (int)teamType, "once", once);
        }

        /// <summary>
        /// Adds a team to the pending battle: one of the player's camp fights the enemy after the
        /// first (a relay), one of the enemy camp is the enemy.
        /// </summary>
        public static void AddBattleTeam(this Player player, BattleType battleType, BattleCamp camp, TeamType teamType)
        {
            DData battle = player.GetBattle(battleType);
            if (battle == null)
            {
                return;
            }
            if (camp == BattleCamp.Enemy)
            {
                battle.Set("enemy", player.GetTeamDb(teamType));
                return;
            }
            var relay = battle.Query("relay") as List<int> ?? new List<int>();
            relay.Add((int)teamType);
            battle.Set("relay", relay);
        }

        /// <summary>
        /// The report of the pending battle once fought, else null.
        /// </summary>
        public static DData GetBattleDb(this Player player, BattleType battleType)
        {
            return player.GetBattle(battleType)?.QueryData("db");
        }

        /// <summary>
        /// The team that last fought a battle of the type (kept after the battle is gone), else null.
        /// </summary>
        public static object GetBattleTeam(this Player player, BattleType battleType)
        {
            return player.BattleTeams.TryGetValue((int)battleType, out DData team) ? team : null;
        }

        /// <summary>
        /// An error of a battle: the pending battle of the type is dropped.
        /// </summary>
        public static DData CommonError(this Player player, BattleType battleType, string code)
        {
            player.RemoveBattle(battleType);
            DData error = ResponseUtil.CommonError(code);
            error.SetInt("type", (int)battleType);
            return error;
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

        public static void CostItem(this Player player, int itemId, int num, string src, bool log = true)
        {
            player.Role.CostItem(itemId, num, src, log);
        }

        public static void GiveBonus(this Player player, int itemId, int num, string src)
        {
            player.Role.GiveBonus(itemId, num, src);
        }

        public static void GiveBonus(this Player player, RewardInfos infos, string src)
        {
            foreach (KeyValuePair<int, int> info in infos.Items)
            {
                player.Role.GiveBonus(info.Key, info.Value, src);
            }
        }

        /// <summary>
        /// Sets the experience the role's next level needs, for the level given (its own level
        /// when not above 0).
        /// </summary>
        public static void RefreshNextExp(this Player player, int level)
        {
            RoleFigure figure = player.Role.Figure;
            figure.NextExp = RoleLevelConfigCategory.Instance.Get(level > 0 ? level : figure.Level)?.Exp ?? 0;
        }

        /// <summary>
        /// Takes a worn equip off its hero into the bag, where it stands alone with its growth.
        /// </summary>
        public static void TakeOffEquip(this Player player, long iid, bool notify)
        {
            HeroEquipEns equip = player.HeroEquips.Get(iid);
            if (equip == null)
            {
                return;
            }
            UnitEns unit = player.GetUnit(equip.Equiper);
            unit?.SetEquip(ItemConfigCategory.Instance.GetEquipType(equip.ClassId), 0);
            player.HeroEquips.Remove(equip.Index);
            player.Equips.Add(new EquipEns { IID = equip.IID, ClassId = equip.ClassId, IsUnaided = true, Level = equip.Level, Star = equip.Star });
            if (notify && unit != null)
            {
                player.AddExtraMessage((int)ExtraMessageType.TakeOffEquip, unit.IID);
            }
        }
    }
}

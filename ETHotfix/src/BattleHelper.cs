using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Runs the game's battles on this server: the attacker's team against the enemy that the
    /// player's pending battle holds, from its seed, so the same seed and teams give the same
    /// battle.
    /// </summary>
    public static class BattleHelper
    {
        /// <summary>
        /// A battlefield of the two teams, ready to Run.
        /// </summary>
        public static BaseBattleField CreateField(BattleType battleType, long seed, DData attacker, DData defender, BattleCheckKind checkKind = BattleCheckKind.Battle)
        {
            var battleField = new BaseBattleField(battleType, seed, checkKind);
            battleField.BattleUnit.CreateTeam(attacker, BattleCamp.Player);
            battleField.BattleUnit.CreateTeam(defender, BattleCamp.Enemy);
            return battleField;
        }

        /// <summary>
        /// Fights the pending battle with the team that args name ("team"), else the player's team
        /// of the battle's team type, and replies with its report: logDb (iswin, seed, frame,
        /// damage and, for a fought battle, its lines), resultDb (the units' health left), result
        /// (1 won, 0 lost) and checkDamage (the damage the attacker dealt; a relay's teams then
        /// fight the enemy in turn and their damage adds up). The enemy is the battle's own, else
        /// the one of the theme config that args name (GetThemeEnemy).
        /// The battle's report is kept (BattleRecordSystem) under the player's id as its group.
        /// </summary>
        public static async ETTask<DData> QueryBattle(BattleType battleType, Player player, DData args, BattleCheckKind checkKind)
        {
            DData battle = player.GetBattle(battleType);
            DData team = args.QueryData("team");
            if (team == null && battle?.ContainsKey("teamType") == true)
            {
                team = player.GetTeamDb((TeamType)battle.QueryInt("teamType"));
            }
            DData enemy = battle?.QueryData("enemy") ?? GetThemeEnemy(args);
            if (battle == null || enemy == null)
            {
                return ResponseUtil.CommonError(ErrType.Battle_Data_Expired);
            }
            if (team == null)
            {
                return ResponseUtil.CommonError(ErrType.Data_Error);
            }
            long seed = battle.QueryLong("seed");
            BaseBattleField battleField = CreateField(battleType, seed, team, enemy, checkKind);
            battleField.Run();
            DData reply = Reply(battleField);
            if (battle.Query("relay") is System.Collections.Generic.List<int> relay)
            {
                long damage = reply.QueryLong("checkDamage");
                for (int i = 0; i < relay.Count; i++)
                {
                    BaseBattleField next = CreateField(battleType, seed + i + 1, player.GetTeamDb((TeamType)relay[i]), enemy, checkKind);
                    next.Run();
                    damage += next.Damage[(int)BattleCamp.Player];
                }
                reply.SetLong("checkDamage", damage);
            }
            battle.Set("db", reply);
            player.BattleTeams[(int)battleType] = team;
            BattleRecordComponent records = SingleComponent<BattleRecordComponent>.Instance;
            if (records != null)
            {
                await records.Record(battleType, player.Role.Id, team, enemy, reply);
            }
            if (battle.QueryBoolean("once"))
            {
                player.RemoveBattle(battleType);
            }
            SingleComponent<BattleLogDataComponent>.Instance?.Save(player.Guid, (int)battleType, reply.QueryData("logDb"));
            return reply;
        }

        /// <summary>
        /// The enemy of a theme battle: the boss that args name ("boss" at "level"), else the
        /// Enemy units of stage "no" (1 when none) of the theme ("id", else "theme") in its
        /// Category2 table, at the stage's Level; null when there is none.
        /// </summary>
        public static DData GetThemeEnemy(DData args)
        {
            var units = new System.Collections.Generic.List<DData>();
            int boss = args.QueryInt("boss");
            if (boss > 0)
            {
                units.Add(new DData("id", boss, "lv", System.Math.Max(1, args.QueryInt("level", 1)), "slot", 5));
            }
            else
            {
                ThemesConfig theme = ThemesConfigCategory.Instance.Get(args.QueryInt("id", args.QueryInt("theme")));
                ThemeConfig stage = theme?.GetCategory2<ThemeConfigCategory>()?.Get(args.QueryInt("no", 1));
                if (stage?.Enemy == null)
                {
                    return null;
                }
                for (int i = 0; i < stage.Enemy.Length && i < 9; i++)
                {
                    units.Add(new DData("id", stage.Enemy[i], "lv", System.Math.Max(1, stage.Level), "slot", i + 1));
                }
            }
            return new DData("Name", "Boss", "team", new DData("Power", 0L, "units", units));
        }

        /// <summary>
        /// Fights a pending battle without showing it: the reply's parts go into response and the
        /// battle keeps its report; null when it was fought, else the error.
        /// </summary>
        public static async ETTask<DData> StartJumpBattle(BattleType battleType, Player player, DData args, DData response)
        {
            DData reply = await QueryBattle(battleType, player, args, BattleCheckKind.Battle);
            if (!reply.IsSuccess())
            {
                return reply;
            }
            response.Copy(reply);
            return null;
        }

        private static DData Reply(BaseBattleField battleField)
        {
            long damage = battleField.Damage[(int)BattleCamp.Player];
            var log = new DData("iswin", battleField.IsWin, "seed", battleField.BattleInfo.Seed, "type", (int)battleField.BattleType,
                "frame", battleField.FrameTimer.Frame, "damage", damage, "cbv", BattleMgr.FVersion);
            if (battleField.BattleInfo.CheckKind == BattleCheckKind.Battle)
            {
                log.Set("log", battleField.BattleInfo.Logs);
            }
            var result = new DData("win", battleField.IsWin, "atk", UnitsLeft(battleField, false), "def", UnitsLeft(battleField, true));
            return new DData("logDb", log, "resultDb", result, "result", battleField.IsWin ? 1 : 0, "checkDamage", damage);
        }

        private static System.Collections.Generic.List<DData> UnitsLeft(BaseBattleField battleField, bool isEnemy)
        {
            var units = new System.Collections.Generic.List<DData>();
            foreach (SubUnit unit in battleField.Units)
            {
                if (unit.IsEnemy == isEnemy && !unit.IsSummon)
                {
                    units.Add(new DData("id", unit.UnitId, "slot", unit.UnitData.Slot, "hp", unit.Hp));
                }
            }
            return units;
        }

        /// <summary>
        /// A robot opponent's name, the same for the same robot.
        /// </summary>
        public static string GetRobotName(long actorId)
        {
            return $"Robot{actorId}";
        }
    }
}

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
        /// Fights the pending battle with the team that args name ("team") and replies with its
        /// report: logDb (iswin, seed, frame, damage and, for a fought battle, its lines),
        /// resultDb (the units' health left), result (1 won, 0 lost) and checkDamage (the damage
        /// the attacker dealt). The log goes to the battle-log store where the server keeps one.
        /// </summary>
        public static async ETTask<DData> QueryBattle(BattleType battleType, Player player, DData args, BattleCheckKind checkKind)
        {
            DData battle = player.GetBattle(battleType);
            DData team = args.QueryData("team");
            if (battle == null || battle.QueryData("enemy") == null)
            {
                return ResponseUtil.CommonError(ErrType.Battle_Data_Expired);
            }
            if (team == null)
            {
                return ResponseUtil.CommonError(ErrType.Data_Error);
            }
            BaseBattleField battleField = CreateField(battleType, battle.QueryLong("seed"), team, battle.QueryData("enemy"), checkKind);
            battleField.Run();
            DData reply = Reply(battleField);
            battle.Set("db", reply);
            SingleComponent<BattleLogDataComponent>.Instance?.Save(player.Guid, (int)battleType, reply.QueryData("logDb"));
            return reply;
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
            foreach (var pair in reply)
            {
                response[pair.Key] = pair.Value;
            }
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

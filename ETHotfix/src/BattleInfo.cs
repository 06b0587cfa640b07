using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A battle's seed and random numbers, its geometry (x from -RightLimit to RightLimit, floors
    /// of FloorHeight from MapStartY) and its report.
    /// </summary>
    public class BattleInfo
    {
        public static readonly Fix64 FloorHeight = Fix64.New(1.2f);

        public readonly BaseBattleField BattleField;
        public readonly long Seed;
        public readonly RandomX FightRandom;
        public readonly BattleCheckKind CheckKind;
        public readonly List<string> Logs = new List<string>();

        public Fix64 RightLimit = 12;
        public Fix64 MapStartY = Fix64.zero;
        public Fix64 LandCenterY = FloorHeight;

        public BattleInfo(BaseBattleField battleField, long seed, BattleCheckKind checkKind)
        {
            this.BattleField = battleField;
            this.Seed = seed;
            this.FightRandom = new RandomX(seed);
            this.CheckKind = checkKind;
        }

        /// <summary>
        /// A line of the report, kept for a fought battle (BattleCheckKind.Battle).
        /// </summary>
        public void AddLog(string text, bool isEnemy)
        {
            if (this.CheckKind == BattleCheckKind.Battle)
            {
                this.Logs.Add($"{this.BattleField.FrameTimer.Frame}|{(isEnemy ? 1 : 0)}|{text}");
            }
        }

        /// <summary>
        /// The y of a floor (1 is the lowest).
        /// </summary>
        public Fix64 GetFloorY(int floor)
        {
            return this.MapStartY + FloorHeight * (floor - 1);
        }

        /// <summary>
        /// How many living units of a camp stand on a floor.
        /// </summary>
        public int GetFloorNum(bool isEnemy, int floor)
        {
            return this.BattleField.Units.FindAll(u => !u.IsDie && u.IsEnemy == isEnemy && u.BattleUnitData.RealFloor == floor).Count;
        }

        /// <summary>
        /// The highest floor that a living unit of the camp stands on, 0 when none.
        /// </summary>
        public int GetMaxUnitFloor(bool isEnemy)
        {
            int max = 0;
            foreach (SubUnit unit in this.BattleField.Units)
            {
                if (!unit.IsDie && unit.IsEnemy == isEnemy && unit.BattleUnitData.RealFloor > max)
                {
                    max = unit.BattleUnitData.RealFloor;
                }
            }
            return max;
        }
    }
}

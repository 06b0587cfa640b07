using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A team in battle: its units' data (summons and the castle included) and the relations of
    /// its guards in the formation's floors and columns.
    /// </summary>
    public class TeamData
    {
        public readonly BaseBattleField BattleField;
        public readonly BattleCamp Camp;
        public readonly List<UnitData> Units = new List<UnitData>();
        public string Name;
        public long Power;

        public TeamData(BaseBattleField battleField, BattleCamp camp)
        {
            this.BattleField = battleField;
            this.Camp = camp;
        }

        /// <summary>
        /// The team's own heroes (no summons, no castle).
        /// </summary>
        public LongArray GetBattleHeroes(bool containDie)
        {
            LongArray ids = LongArray.Create(this.Units.Count);
            foreach (UnitData data in this.Units)
            {
                if (data.Slot > 0 && (containDie || !data.SubUnit.IsDie))
                {
                    ids.Add(data.SubUnit.Id);
                }
            }
            return ids;
        }

        public UnitData GetUnitBySlot(int slot)
        {
            return this.Units.Find(d => d.Slot == slot);
        }

        /// <summary>
        /// The team's guards that stand in the relation to the unit's floor and column: Around (next
        /// on the floor or the column), Cross (the floor and the column), Neighbor, ColNeighbor,
        /// Floor, Column, Opposite (the same place), FrontAll and RearAll (the floor before or after
        /// it), Front and Rear (the first and last on the floor), FrontNear and RearNear. Column 1
        /// is the front.
        /// </summary>
        public LongArray GetBattleRelativeUnit(SubUnit unit, string relation, bool containDie)
        {
            int floor = unit.UnitData.Floor, column = unit.BattleUnitData.Column;
            var guards = this.Units.FindAll(d => d.SubUnit != unit && d.SubUnit.IsGuard && d.Slot > 0 && (containDie || !d.SubUnit.IsDie));
            int first = int.MaxValue, last = int.MinValue;
            foreach (UnitData d in guards)
            {
                if (d.Floor == floor)
                {
                    first = Math.Min(first, d.SubUnit.BattleUnitData.Column);
                    last = Math.Max(last, d.SubUnit.BattleUnitData.Column);
                }
            }
            LongArray ids = LongArray.Create(guards.Count);
            foreach (UnitData d in guards)
            {
                int f = d.Floor, c = d.SubUnit.BattleUnitData.Column;
                bool match = relation switch
                {
                    "Around" => (f == floor && Math.Abs(c - column) == 1) || (c == column && Math.Abs(f - floor) == 1),
                    "Cross" => f == floor || c == column,
                    "Neighbor" => f == floor && Math.Abs(c - column) == 1,
                    "ColNeighbor" => c == column && Math.Abs(f - floor) == 1,
                    "Floor" => f == floor,
                    "Column" => c == column,
                    "Opposite" => f == floor && c == column,
                    "FrontAll" => f == floor && c < column,
                    "RearAll" => f == floor && c > column,
                    "Front" => f == floor && c == first,
                    "Rear" => f == floor && c == last,
                    "FrontNear" => f == floor && c == column - 1,
                    "RearNear" => f == floor && c == column + 1,
                    _ => false,
                };
                if (match)
                {
                    ids.Add(d.SubUnit.Id);
                }
            }
            return ids;
        }
    }
}

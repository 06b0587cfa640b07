using System;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Makes a battle's units. A team document is {"Name", "team": {"Power", "units": [{"id",
    /// "lv", "slot", "skills", "skin"}], "castle": {"id", "lv"}}}: slots 1 to 9 fill three floors
    /// of three columns, column 1 nearest the middle; a unit's skills are its config's unless the
    /// entry names them.
    /// </summary>
    public class BattleUnit
    {
        private readonly BaseBattleField battleField;

        public BattleUnit(BaseBattleField battleField)
        {
            this.battleField = battleField;
        }

        public TeamData CreateTeam(DData doc, BattleCamp camp)
        {
            DData team = doc.QueryData("team") ?? doc;
            var teamData = new TeamData(this.battleField, camp) { Name = doc.QueryString("Name"), Power = team.QueryLong("Power") };
            this.battleField.Teams.Add(teamData);
            int forward = camp == BattleCamp.Player ? 1 : -1;
            foreach (DData entry in team.QueryDataArray("units") ?? Array.Empty<DData>())
            {
                UnitData data = this.CreateUnitData(teamData, entry);
                int slot = Math.Clamp(entry.QueryInt("slot", 1), 1, 9);
                data.Slot = slot;
                data.Floor = (slot - 1) / 3 + 1;
                int column = (slot - 1) % 3 + 1;
                Fix64 x = -forward * (Fix64.New(3) + Fix64.New(1.5f) * (column - 1));
                this.CreateUnit(data, Fix3.New(x, this.battleField.BattleInfo.GetFloorY(data.Floor))).BattleUnitData.Column = column;
            }
            DData castle = team.QueryData("castle");
            if (castle != null)
            {
                UnitData data = this.CreateUnitData(teamData, castle);
                data.Floor = 2;
                this.CreateUnit(data, Fix3.New(-forward * Fix64.New(11), this.battleField.BattleInfo.LandCenterY)).IsCastle = true;
            }
            return teamData;
        }

        private UnitData CreateUnitData(TeamData team, DData entry)
        {
            UnitData data = this.CreateSummon(team, entry.QueryInt("id"), entry.QueryInt("lv", 1));
            data.Skin = entry.QueryString("skin");
            if (entry.Query("skills") is System.Collections.IList skills)
            {
                data.Skills.Clear();
                foreach (object id in skills)
                {
                    data.Skills.Add(Convert.ToInt32(id));
                }
            }
            return data;
        }

        /// <summary>
        /// A unit's data at a level: each level above 1 adds a tenth of its config's health and
        /// attack.
        /// </summary>
        public UnitData CreateSummon(TeamData team, int unitId, int lv)
        {
            UnitConfig config = UnitConfigCategory.Instance.Get(unitId) ?? throw new ArgumentException($"unit {unitId} has no config");
            Fix64 grow = Fix64.one + Fix64.New(lv - 1) / 10;
            var data = new UnitData
            {
                UnitId = unitId,
                Level = lv,
                Config = config,
                TeamData = team,
                MaxHp = (grow * config.Hp).int_value,
                BaseAttack = grow * config.Atk,
                AtkRange = config.AtkRange,
                AtkInterval = config.AtkSpeed,
                MoveSpeed = config.MoveSpeed,
                UnitAtkType = config.AtkType,
            };
            data.Skills.AddRange(config.Skills ?? Array.Empty<int>());
            return data;
        }

        /// <summary>
        /// Puts a unit on the battlefield with its skills.
        /// </summary>
        public SubUnit CreateUnit(UnitData data, Fix3 pos)
        {
            var unit = new SubUnit(this.battleField, data, this.battleField.IDGenerater.Get());
            data.TeamData.Units.Add(data);
            unit.RefreshCustomPosition(pos);
            unit.RefreshPos();
            this.battleField.AddUnit(unit);
            foreach (int skillId in data.Skills)
            {
                unit.SkillComponent.AddSkillData(skillId);
            }
            return unit;
        }

        /// <summary>
        /// The units of a camp on a floor of its formation, but the given unit.
        /// </summary>
        public LongArray GetUnitBySkillSite(BattleCamp camp, SkillSite site, SubUnit unit, bool containDie)
        {
            int floor = site - SkillSite.FloorOne + 1;
            LongArray units = LongArray.Create(4);
            foreach (SubUnit u in this.battleField.Units)
            {
                if (u != unit && u.BattleCamp == camp && u.BattleUnitData.RealFloor == floor && (containDie || !u.IsDie))
                {
                    units.Add(u.Id);
                }
            }
            return units;
        }
    }
}

using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The skill rules the nodes share: release data keys, skill positions and areas, scripted moves
    /// and the summon pipeline.
    /// </summary>
    public class SkillHelper : SingleComponent<SkillHelper>
    {
        public const string FromUnitId = "FromUnitId";
        public const string SkillData = "SkillData";
        public const string AtkIndex = "AtkIndex";
        public const string MaxAtkIndex = "MaxAtkIndex";
        public const string SkillDamage = "SkillDamage";
        public const string NoCheckAtkIndex = "NoCheckAtkIndex";

        /// <summary>
        /// Gives a buff of the tree's data its unique id when the data leaves it 0 (or always, when
        /// reset).
        /// </summary>
        public void InitBuffId(ETRuntimeTree tree, SingleBuffData buff, bool reset)
        {
            if (buff.Id == 0 || reset)
            {
                buff.Id = tree.BattleField.IDGenerater.Get();
            }
        }

        /// <summary>
        /// A frame of a scripted move, for one unit: an enemy that the mover passed since the last
        /// frame (between Charge_LastMovePos and Charge_MovePos, on its height) gets the move's buffs
        /// once, BuffList going forward and BackBuffList going back.
        /// </summary>
        public void MoveUpdateAction(ETRuntimeTree tree, MoveData data, SubUnit unit, NPGetSkillTarget select, Dictionary<long, Fix64> hit)
        {
            SubUnit mover = tree.SubUnit;
            if (unit.IsDie || hit.ContainsKey(unit.Id) || !select.Match(mover, unit))
            {
                return;
            }
            Fix3 last = tree.DData.QueryFix3("Charge_LastMovePos");
            Fix3 now = tree.DData.QueryFix3("Charge_MovePos");
            Fix64 reach = Fix64.New(0.5f);
            Fix64 minX = (last.x < now.x ? last.x : now.x) - reach;
            Fix64 maxX = (last.x < now.x ? now.x : last.x) + reach;
            Fix64 dy = unit.Position.y - now.y;
            if (unit.Position.x < minX || unit.Position.x > maxX || dy > BattleInfo.FloorHeight || -dy > BattleInfo.FloorHeight)
            {
                return;
            }
            hit.Add(unit.Id, tree.BattleField.FrameTimer.Frame);
            foreach (SingleBuffData buff in (now.x < last.x) == (mover.Forward > 0) ? data.BackBuffList : data.BuffList)
            {
                unit.BuffComponent.AddBuff(buff, mover);
            }
        }

        /// <summary>
        /// Clears the motions that nodes set, so the unit plays its own.
        /// </summary>
        public void ResetAnim(SubUnit unit)
        {
            foreach (string key in new[] { UnitDataKey.Motion_Idle, UnitDataKey.Motion_Move, UnitDataKey.Motion_Attack, UnitDataKey.Motion_Skill, UnitDataKey.Motion_Die, UnitDataKey.Motion_SkillAtkNum, UnitDataKey.Motion_CustomFall })
            {
                unit.BattleData.Remove(key);
            }
        }

        /// <summary>
        /// The middle of a camp's formation on a floor.
        /// </summary>
        public Fix3 CheckPos(ETRuntimeTree tree, BaseBattleField battleField, bool isEnemy, int floor)
        {
            Fix64 x = Fix64.New(isEnemy ? 4.5f : -4.5f);
            Fix64 y = battleField.BattleInfo.GetFloorY(System.Math.Clamp(floor, 1, 3));
            return Fix3.New(x, y, MapComponent.Instance.GetWorldZ(y, (int)battleField.BattleType));
        }

        /// <summary>
        /// posType 1 keeps the point inside the battlefield, 2 puts it on the land line, 0 leaves it.
        /// </summary>
        public Fix3 CheckPosCheck(ETRuntimeTree tree, Fix3 pos, int posType)
        {
            if (posType == 1)
            {
                return tree.BattleField.CheckBattleFieldPos(pos, null);
            }
            if (posType == 2)
            {
                pos.y = tree.BattleField.BattleInfo.LandCenterY;
            }
            return pos;
        }

        /// <summary>
        /// Whether a unit is within a skill area around center: Circle by distance on the plane,
        /// Line ahead of the caster (by its facing) on the center's floor; a castle as a whole
        /// spans every height. Self and Target take any unit.
        /// </summary>
        public bool CheckInUnitArea(SkillScope scope, Fix64 area, Fix3 center, SubUnit unit, int forward, bool castleAsWhole)
        {
            Fix3 d = unit.Position - center;
            d.z = Fix64.zero;
            if (castleAsWhole && unit.IsCastle)
            {
                d.y = Fix64.zero;
            }
            switch (scope)
            {
                case SkillScope.Circle:
                    return d.magnitude2 <= area;
                case SkillScope.Line:
                    Fix64 ahead = d.x * forward;
                    return ahead >= Fix64.zero && ahead <= area && d.y * d.y * 4 <= BattleInfo.FloorHeight * BattleInfo.FloorHeight;
                default:
                    return true;
            }
        }

        public int GetSummonLv(SkillData skillData)
        {
            return skillData.Unit.UnitData.Level;
        }

        /// <summary>
        /// A summon's place on a row, one unit in front of its master, moved by offsetX.
        /// </summary>
        public Fix3 GetSummonPos(SkillData skillData, int unitId, int row, Fix64 offsetX)
        {
            UnitSite site = UnitConfigCategory.Instance.Get(unitId)?.UnitSite ?? UnitSite.Land;
            Fix64 y = MapComponent.Instance.GetRowY(site, row, skillData.BattleField);
            Fix64 x = skillData.Position.x + (Fix64.one + offsetX) * skillData.Forward;
            return Fix3.New(x, y, MapComponent.Instance.GetWorldZ(y, (int)skillData.BattleField.BattleType));
        }

        /// <summary>
        /// A summon's stats: its own config's when read from config, else its master's times the
        /// summon ratios of data (a ratio of 0 keeps its own); invincible or an item by subType;
        /// its lifetime and NoLifeHp from data.
        /// </summary>
        public UnitData CreateSummonData(UnitData unitData, UnitSkillConfig config, UnitData master, SkillSubType subType, DData data, long releaseID)
        {
            if (subType != SkillSubType.读取配置)
            {
                Fix64 damage = data.QueryFix64("SummonDamage");
                Fix64 hp = data.QueryFix64("SummonHpPercent");
                Fix64 speed = data.QueryFix64("SummonAtkSpeed");
                if (damage > Fix64.zero)
                {
                    unitData.BaseAttack = master.BaseAttack * damage;
                }
                if (hp > Fix64.zero)
                {
                    unitData.MaxHp = (hp * master.MaxHp).int_value;
                }
                if (speed > Fix64.zero)
                {
                    unitData.AtkInterval = master.AtkInterval / speed;
                }
            }
            unitData.Invincible = subType == SkillSubType.继承无敌;
            unitData.IsItem = subType == SkillSubType.召唤物品;
            unitData.LifeTime = data.QueryFix64("SummonTime");
            unitData.NoLifeHp = data.QueryBoolean("NoLifeHp");
            unitData.MasterID = master.SubUnit.Id;
            return unitData;
        }

        /// <summary>
        /// Puts a summon on the battlefield, on or above the land unless ignoreLand, idle.
        /// </summary>
        public SubUnit AfterCreateSummonData(SkillData skillData, long releaseID, Fix3 pos, UnitData unitData, string appearAnim, string idleAnim, bool ignoreLand)
        {
            BaseBattleField battleField = skillData.BattleField;
            if (!ignoreLand && pos.y < battleField.BattleInfo.MapStartY)
            {
                pos.y = battleField.BattleInfo.MapStartY;
                pos.z = MapComponent.Instance.GetWorldZ(pos.y, (int)battleField.BattleType);
            }
            if (!string.IsNullOrEmpty(idleAnim) && idleAnim != "Idle")
            {
                unitData.BattleData.SetOther(UnitDataKey.Motion_Idle, idleAnim);
            }
            SubUnit unit = battleField.BattleUnit.CreateUnit(unitData, pos);
            battleField.BattleInfo.AddLog($"[{skillData.Unit.GetName()}]召唤[{unit.GetName()}]", unit.IsEnemy);
            return unit;
        }
    }
}

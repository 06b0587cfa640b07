using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Who attacks whom: a unit attacks its forced target, else its priority (bound) target, else
    /// the nearest selectable living enemy; each unit knows who attacks it or is forced onto it
    /// (FightDistance).
    /// </summary>
    public class FightComponent
    {
        private readonly BaseBattleField battleField;
        private readonly Dictionary<long, long> enemies = new Dictionary<long, long>();
        private readonly Dictionary<long, long> forced = new Dictionary<long, long>();
        private readonly Dictionary<long, long> priority = new Dictionary<long, long>();
        private readonly Dictionary<long, FightDistance> distances = new Dictionary<long, FightDistance>();

        public FightComponent(BaseBattleField battleField)
        {
            this.battleField = battleField;
        }

        /// <summary>
        /// Makes the owner's bound unit (the release's skill slot, else the generic one) its
        /// priority target, or drops it when unbound, and looks for its enemy again.
        /// </summary>
        public void UpdateUnitCheck(SubUnit owner, bool isBind, long releaseID, PriorityAtkType type)
        {
            this.priority.Remove(owner.Id);
            if (isBind && type == PriorityAtkType.BindTarget)
            {
                SkillData skill = this.battleField.SkillRelease.Get(releaseID)?.Query<SkillData>(SkillHelper.SkillData);
                long id = skill == null ? 0 : owner.BattleData.QueryLong(UnitDataKey.SkillBindId + skill.SkillID);
                this.priority[owner.Id] = id != 0 ? id : owner.BattleData.QueryLong(UnitDataKey.BindId);
            }
            this.FindEnemy(owner);
        }

        /// <summary>
        /// With force the attacker attacks the target until released (while the target lives);
        /// without, it is released.
        /// </summary>
        public void ForceUpdateUnitEnemy(SubUnit attacker, long targetIID, bool force)
        {
            this.GetFightDistance(this.GetUnitForceTarget(attacker))?.Attacked.Remove(attacker.Id);
            this.forced.Remove(attacker.Id);
            if (force)
            {
                this.forced[attacker.Id] = targetIID;
                this.AddAttacked(targetIID, attacker.Id);
            }
            this.FindEnemy(attacker);
        }

        public long GetUnitForceTarget(SubUnit unit)
        {
            return this.forced.TryGetValue(unit.Id, out long id) ? id : 0;
        }

        public FightDistance GetFightDistance(long unitIID)
        {
            return this.distances.TryGetValue(unitIID, out FightDistance fd) ? fd : null;
        }

        /// <summary>
        /// The unit's enemy; with check, none when that enemy can no longer be attacked.
        /// </summary>
        public SubUnit GetEnemyUnit(long unitId, bool check = false)
        {
            SubUnit enemy = this.enemies.TryGetValue(unitId, out long id) ? this.battleField.GetUnit(id) : null;
            return check && enemy != null && !enemy.CanSelect ? null : enemy;
        }

        /// <summary>
        /// The unit's enemy, found again when it has none that can be selected.
        /// </summary>
        public SubUnit GetOrFindEnemy(SubUnit unit)
        {
            SubUnit enemy = this.GetEnemyUnit(unit.Id, true);
            if (enemy == null)
            {
                this.FindEnemy(unit);
                enemy = this.GetEnemyUnit(unit.Id);
            }
            return enemy;
        }

        public void FindEnemy(SubUnit unit)
        {
            SubUnit target = this.Valid(unit, this.GetUnitForceTarget(unit)) ?? this.Valid(unit, this.priority.TryGetValue(unit.Id, out long p) ? p : 0);
            if (target == null)
            {
                Fix64 best = Fix64.zero;
                foreach (SubUnit u in this.battleField.Units)
                {
                    if (u.IsEnemy != unit.IsEnemy && !u.IsDie && u.CanSelect)
                    {
                        Fix64 d = (u.Position - unit.Position).magnitude2;
                        if (target == null || d < best)
                        {
                            target = u;
                            best = d;
                        }
                    }
                }
            }
            this.SetEnemy(unit, target?.Id ?? 0);
        }

        private SubUnit Valid(SubUnit unit, long id)
        {
            SubUnit target = id == 0 ? null : this.battleField.GetUnit(id);
            return target != null && target.IsEnemy != unit.IsEnemy ? target : null;
        }

        /// <summary>
        /// A unit stays in the attacked list of the target it is forced onto.
        /// </summary>
        private void SetEnemy(SubUnit unit, long id)
        {
            if (this.enemies.TryGetValue(unit.Id, out long old) && old != this.GetUnitForceTarget(unit))
            {
                this.GetFightDistance(old)?.Attacked.Remove(unit.Id);
            }
            this.enemies[unit.Id] = id;
            this.AddAttacked(id, unit.Id);
        }

        private void AddAttacked(long id, long attackerId)
        {
            if (id == 0)
            {
                return;
            }
            if (!this.distances.TryGetValue(id, out FightDistance fd))
            {
                fd = new FightDistance();
                this.distances.Add(id, fd);
            }
            if (!fd.Attacked.Contains(attackerId))
            {
                fd.Attacked.Add(attackerId);
            }
        }
    }
}

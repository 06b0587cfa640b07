/*
 * Applies damage, healing and death to a battle unit, and ages summons each frame. DoDamage stores
 * the incoming amount under RealDamage so that the victim's BeDamaged trigger skills can change it
 * before it is read back, taken from Hp and added to the attacker camp's total. Die runs only once
 * per unit: it zeroes Hp, records the killer's id, cancels the unit's running skills and fires the
 * killer's Kill triggers.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A unit's health: damage (which its BeDamaged trigger skills may cut first), cures, death
    /// and a summon's lifetime.
    /// </summary>
    public class LifeComponent
    {
        private readonly SubUnit unit;
        /// <summary>
        /// Seconds of life remaining, starting from the unit's LifeTime.
        /// </summary>
        private Fix64 lifeLeft;

        public LifeComponent(SubUnit unit)
        {
            this.unit = unit;
            this.lifeLeft = unit.UnitData.LifeTime;
        }

        public void DoDamage(SubUnit from, Fix64 damage, long releaseID)
        {
            if (this.unit.IsDie || this.unit.UnitData.Invincible)
            {
                return;
            }
            this.unit.BattleData.SetOther(UnitDataKey.RealDamage, damage);
            if (from != null)
            {
                this.unit.SkillComponent.OnTriggerSkill(RefTriggerType.BeDamaged, releaseID, from);
            }
            // The value is read back after the triggers run, and anything below 0 becomes 0, so
            // damage never raises Hp.
            int real = System.Math.Max(0, this.unit.BattleData.QueryFix64(UnitDataKey.RealDamage).int_value);
            this.unit.Hp -= real;
            if (from != null)
            {
                // Damage totals are kept per attacker camp, indexed by the camp's numeric
                // BattleCamp value.
                this.unit.BattleField.Damage[(int)from.BattleCamp] += real;
                SkillData skill = this.unit.BattleField.SkillRelease.Get(releaseID)?.Query<SkillData>(SkillHelper.SkillData);
                this.unit.BattleField.BattleInfo.AddLog($"[{from.GetName()}]{(skill == null ? "攻击" : "技能" + skill.SkillID)}[{this.unit.GetName()}]-{real}", from.IsEnemy);
            }
            // The test is less-or-equal, so damage that brings Hp exactly to 0 also kills.
            if (this.unit.Hp <= 0)
            {
                this.Die(from, releaseID);
            }
        }

        public void DoCure(int hp, SubUnit from, string effect, bool isCrit, SkillKind kind, long releaseID)
        {
            if (this.unit.IsDie || hp <= 0)
            {
                return;
            }
            // Healing is capped at MaxHp: with Hp 90, MaxHp 100 and a cure of 30, Hp becomes 100.
            this.unit.Hp = System.Math.Min(this.unit.MaxHp, this.unit.Hp + hp);
            this.unit.BattleField.BattleInfo.AddLog($"[{this.unit.GetName()}]回复{hp}", this.unit.IsEnemy);
        }

        public void Die(SubUnit from, long releaseID)
        {
            if (this.unit.IsDie)
            {
                return;
            }
            // Hp is forced to 0, so a death from lifetime or a direct call leaves no health
            // behind.
            this.unit.Hp = 0;
            this.unit.IsDie = true;
            this.unit.BattleData.SetOther(UnitDataKey.DieSourceId, from?.Id ?? 0);
            this.unit.SetUnitState(UnitState.Die, null, true);
            this.unit.BattleField.BattleInfo.AddLog($"[{this.unit.GetName()}]阵亡", this.unit.IsEnemy);
            this.unit.SkillComponent.CancelAll();
            // Kill triggers fire only for a living killer; deaths from lifetime pass a null
            // killer.
            if (from != null && !from.IsDie)
            {
                from.SkillComponent.OnTriggerSkill(RefTriggerType.Kill, releaseID, this.unit);
            }
        }

        /// <summary>
        /// A frame of a summon's life: it ends when the lifetime runs out, and it loses its health
        /// over that time unless NoLifeHp.
        /// </summary>
        public void Update()
        {
            // A LifeTime of zero or less means the unit has no time limit, and nothing here
            // changes.
            if (this.unit.UnitData.LifeTime <= Fix64.zero)
            {
                return;
            }
            Fix64 frame = FrameTimer.FrameSeconds;
            this.lifeLeft -= frame;
            if (!this.unit.UnitData.NoLifeHp)
            {
                // Each frame removes MaxHp times the frame's share of LifeTime, with a minimum of
                // 1. With MaxHp 1000, a LifeTime of 10 s and frames of 0.05 s, that is 5 per
                // frame.
                this.unit.Hp -= System.Math.Max(1, (this.unit.MaxHp * frame / this.unit.UnitData.LifeTime).int_value);
            }
            // The summon dies, with no killer, when either its time or its health runs out.
            if (this.lifeLeft <= Fix64.zero || this.unit.Hp <= 0)
            {
                this.Die(null, 0);
            }
        }
    }
}

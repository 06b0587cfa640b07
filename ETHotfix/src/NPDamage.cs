using System;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// 伤害: deals DamagePercent percent of the caster's attack to each target, times the release's
    /// SkillDamage and ResolveDamageBonus. A kill counts in the tree's KillNum.
    /// </summary>
    [Serializable]
    [NodeMenuLabel("3_伤害/伤害")]
    public class NPDamage : NPImpactData
    {
        [CustomLabel("伤害比例")]
        public float DamagePercent = 100;

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (this.UnAvailable)
            {
                return false;
            }
            if (target == null || target.IsDie)
            {
                return true;
            }
            SubUnit caster = this.RuntimeTree.SubUnit;
            Fix64 damage = caster.UnitData.BaseAttack * this.DamagePercent / Fix64.hundred
                * battleField.SkillRelease.Get(releaseID).QueryFix64(SkillHelper.SkillDamage) * this.ResolveDamageBonus(target);
            target.LifeComponent.DoDamage(caster, damage, releaseID);
            if (target.IsDie)
            {
                this.RuntimeTree.DData.AddInt(ImpactDataKey.KillNum);
            }
            return true;
        }

        /// <summary>
        /// The multiplier for one target; 1 leaves the damage as it is.
        /// </summary>
        protected virtual Fix64 ResolveDamageBonus(SubUnit target)
        {
            return Fix64.one;
        }
    }
}

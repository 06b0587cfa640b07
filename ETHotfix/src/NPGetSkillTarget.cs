using System;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// 获取技能目标: makes the living units of one side the skill's targets, nearest to the caster
    /// first. Embedded in other nodes, it is the filter of the units they reach (Match).
    /// </summary>
    [Serializable]
    [NodeMenuLabel("2_筛选目标/获取技能目标")]
    public class NPGetSkillTarget : NPImpactData
    {
        [CustomLabel("是否敌方")]
        public bool IsEnemy = true;
        [CustomLabel("包含死亡")]
        public bool ContainDie;

        public override bool IsArray => true;

        public bool Match(SubUnit owner, SubUnit unit)
        {
            return unit != owner && (unit.IsEnemyNow != owner.IsEnemyNow) == this.IsEnemy && (this.ContainDie || !unit.IsDie);
        }

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            SubUnit owner = this.RuntimeTree.SubUnit;
            var units = battleField.Units.FindAll(u => this.Match(owner, u));
            units.Sort((a, b) => Distance(owner, a).CompareTo(Distance(owner, b)));
            LongArray result = LongArray.Create(units.Count);
            foreach (SubUnit unit in units)
            {
                result.Add(unit.Id);
            }
            this.SetSkillTargets(result);
            return true;
        }

        private static Fix64 Distance(SubUnit a, SubUnit b)
        {
            return (b.Position - a.Position).magnitude2;
        }
    }
}

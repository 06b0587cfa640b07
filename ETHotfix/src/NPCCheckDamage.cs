/*
 * Reduces the damage stored under "RealDamage" on the target's battle data by Percent of it,
 * optionally capped at AtkLimit percent of the tree owner's BaseAttack, and can record the amount
 * taken off in the tree's data.
 */
using System;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("99_自定义/减免伤害")]
    public class NPCCheckDamage : NPImpactData
    {
        [CustomLabel("减免比例")]
        public float Percent;

        [CustomLabel("减免上限比例-攻击")]
        public float AtkLimit;

        [CustomLabel("是否记录减免")]
        public bool IsRecord;

        [CustomLabel("是否释放者")]
        public bool IsSelf;

        protected override void OnInit()
        {
            this.IsSelfTarget = this.IsSelf;
        }

        public override async ETModel.ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (UnAvailable)
            {
                return false;
            }
            // A zero Percent leaves the damage untouched and still succeeds.
            if (target?.BattleData == null || Percent == 0)
            {
                return true;
            }

            Fix64 damage = target.BattleData.QueryFix64("RealDamage");
            // With damage 500 and Percent 20, the reduction is 100. With AtkLimit 10 and
            // BaseAttack 800, the cap is 80, so 80 is taken off and 420 is stored.
            int reduceValue = (Percent / Fix64.hundred * damage).int_value;

            if (AtkLimit > 0)
            {
                int maxLimit = (AtkLimit / Fix64.hundred * RuntimeTree.SubUnit.UnitData.BaseAttack).int_value;
                reduceValue = Math.Min(maxLimit, reduceValue);
            }

            if (IsRecord)
            {
                // The value recorded is the reduction after the cap is applied.
                this.RuntimeTree.DData.SetFix64("ReduceValue", reduceValue);
            }
            damage -= reduceValue;
            target.BattleData.SetOther("RealDamage", damage);
            await ETModel.ETTask.CompletedTask;
            return true;
        }
    }
}

/*
 * Behaviour tree impact node with two modes chosen by IsExist, both acting on the skill's caster
 * taken from the release record rather than on the target, which is only checked for null or
 * death. With IsExist false, OnEnter walks the caster to the right by Dist and leaves it
 * selectable and AI-driven. With IsExist true, OnExit heals the caster once a second while any
 * recorded summon is alive, then releases selectability and AI.
 */
using System;
using System.Collections.Generic;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("99_自定义/利嘴鹤-神鹰召唤")]
    public class NPC3101903 : NPImpactData
    {
        [CustomLabel("是否离开")]
        public bool IsExist;
        
        /// <summary>
        /// The Conditional attributes find this property by name: Dist is shown only when IsExist
        /// is false, CurePercent only when it is true.
        /// </summary>
        public bool GetIsExist => this.IsExist;

        [Conditional(nameof(GetIsExist), BoolTest.ShowIfFalse)]
        [CustomLabel("后退距离")]
        public float Dist;

        [Conditional(nameof(GetIsExist), BoolTest.ShowIfTrue)]
        [CustomLabel("回血比例")]
        public float CurePercent;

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
            if (target == null || target.IsDie)
            {
                return true;
            }

            if (IsExist)
            {
                return await OnExit(battleField, releaseID, target);
            }
            else
            {
                return await OnEnter(battleField, releaseID, target);
            }
        }

        /// <summary>
        /// Speed 2 gives 0.4 units per frame. With startX 10 and Dist 3, endX is 13 and x goes
        /// 10.4, 10.8, and so on, until the eighth step gives 13.2, which the clamp holds at 13.
        /// endX is capped at two units inside the battle's right limit.
        /// </summary>
        private async ETModel.ETTask<bool> OnEnter(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            var dData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = dData.Query<SkillData>("SkillData");
            skillData.Unit.RefreshCustomAI(true);
            skillData.Unit.AddCanSelect();
            skillData.Unit.SetUnitState(UnitState.Run, null, true);
            Fix3 cur = skillData.Position;
            Fix64 speed = 2f;
            Fix64 startX = cur.x;
            Fix64 endX = startX + Dist;
            Fix64 rightLimit = battleField.BattleInfo.RightLimit - 2;
            if (endX > rightLimit)
            {
                endX = rightLimit;
            }

            skillData.Unit.SetFlipX(endX < startX);
            while (true)
            {
                Fix64 add = speed * 0.2f;
                cur.x = Fix64.Clamp(cur.x + add, startX, endX);
                skillData.Unit.RefreshBefore(cur);

                // The wait result is not checked; availability is tested right after it instead.
                await battleField.FrameTimer.WaitAsync(1);
                if (UnAvailable)
                {
                    // Cut short: the caster gets its selectability and AI back.
                    skillData.Unit.ReleaseCanSelect();
                    skillData.Unit.RefreshCustomAI(false);
                    return false;
                }

                if (cur.x >= endX)
                {
                    break;
                }
            }
            // On normal completion the unit faces the flipped direction and goes Idle, but stays
            // selectable and AI-driven.
            skillData.Unit.SetFlipX(true);
            skillData.Unit.SetUnitState(UnitState.Idle, null, true);
            return true;
        }

        /// <summary>
        /// The summon ids are copied into a pooled LongArray, which is disposed at the end. The
        /// heal is MaxHp times CurePercent over 100, truncated: MaxHp 2000 at 5 gives 100. A heal
        /// follows each one-second wait unless the skill has become unavailable or HP is already
        /// full. The loop ends as soon as no summon is found alive, so if none is alive at the
        /// start, no heal happens.
        /// </summary>
        private async ETModel.ETTask<bool> OnExit(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            var dData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = dData.Query<SkillData>("SkillData");
            var summonIds = ETModel.LongArray.Create(skillData.SummonUnit.Length, true);
            summonIds.AddRange(skillData.SummonUnit, true);
            bool allSummonsGone = false;
            int cureHp = (skillData.Unit.MaxHp * (CurePercent / Fix64.hundred)).int_value;
            while (true)
            {
                allSummonsGone = true;
                for (int i = 0; i < summonIds.Length; i++)
                {
                    var unit = battleField.GetUnit(summonIds[i]);
                    if (unit != null && !unit.IsDie)
                    {
                        allSummonsGone = false;
                    }
                }
                if (allSummonsGone)
                {
                    break;
                }
                await battleField.FrameTimer.WaitAsync(1000);
                if (battleField.UnAvailableSkill(releaseID) || skillData.Unit.HpPercent >= 1)
                {
                    break;
                }
                // 治疗
                skillData.Unit.LifeComponent.DoCure(cureHp, skillData.Unit, "None", false, skillData.GetSkillKind(), releaseID);
            }

            // Selectability and AI come back whether the heal ran out or was cut short.
            skillData.Unit.ReleaseCanSelect();
            skillData.Unit.RefreshCustomAI(false);

            summonIds.Dispose();
            return true;
        }
    }
}

/*
 * Overrides the animation names stored in the target's BattleData, or resets them. Each non-empty
 * name field replaces its motion key, and an empty field leaves the current value. Idle and move
 * changes re-apply the unit's current state, so a unit already idle or running switches clips at
 * once.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;

    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 修改动画
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("6_数据/修改动画")]
    public class NPChangeAnim : NPImpactData
    {
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        [CustomLabel("待机动画")]
        public string IdleAnim;
        [CustomLabel("移动动画")]
        public string MoveAnim;
        [CustomLabel("攻击动画")]
        public string AtkAnim;
        [CustomLabel("技能动画")]
        public string SkillAnim;
        /// <summary>
        /// Only written when positive; 0 leaves the stored count as it was.
        /// </summary>
        [CustomLabel("技能攻击动画个数（SkillAtk)")]
        public int SkillAtkNum;
        
        [CustomLabel("死亡动画")]
        public string DieAnim;
        

        /// <summary>
        /// Only ever sets the flag to true, so false never clears an earlier custom death.
        /// </summary>
        [CustomLabel("自定义死亡")]
        public bool CustomDie;
        
        [CustomLabel("是否重置")]
        public bool IsReset;

        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }
        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null)
            {
                return true;
            }
            // A reset ignores every other field on this node.
            if (IsReset)
            {
                SkillHelper.Instance.ResetAnim(target);
                // Re-applies the state for every UnitState ordered at or below Run, which depends
                // on the enum's order.
                if (target.UnitState <= UnitState.Run)
                    target.SetUnitState(target.UnitState);
                return true;
            }

            string anim = IdleAnim;
            if (!string.IsNullOrEmpty(anim))
            {
                target.BattleData.SetOther(UnitDataKey.Motion_Idle, anim);
                // Re-set only when the unit is already idle; in other states the new name is used
                // the next time it becomes idle.
                if (target.UnitState == UnitState.Idle) target.SetUnitState(UnitState.Idle);
            }
            anim = MoveAnim;
            if (!string.IsNullOrEmpty(anim))
            {
                target.BattleData.SetOther(UnitDataKey.Motion_Move, anim);
                // Same as idle: only a unit already running picks up the move clip now.
                if (target.UnitState == UnitState.Run) target.SetUnitState(UnitState.Run);
            }
            anim = AtkAnim;
            if (!string.IsNullOrEmpty(anim)) target.BattleData.SetOther(UnitDataKey.Motion_Attack, anim);
            anim = SkillAnim;
            if (!string.IsNullOrEmpty(anim)) target.BattleData.SetOther(UnitDataKey.Motion_Skill, anim);

            anim = DieAnim;
            if (!string.IsNullOrEmpty(anim))
            {
                target.BattleData.SetOther(UnitDataKey.Motion_Die, anim);
            }
            if (CustomDie) target.BattleData.SetBoolean(UnitDataKey.Motion_CustomFall, true);
                
            int skillAtkNum = SkillAtkNum;
            // A zero or negative value keeps the count already stored.
            if (skillAtkNum > 0)
            {
                target.BattleData.SetOther(UnitDataKey.Motion_SkillAtkNum, skillAtkNum);
            }
            
            return true;
        }
    }
}

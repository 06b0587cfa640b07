/*
 * Scales the attack pass time of the unit that owns the releasing skill, calling
 * AtkComponent.SetPassTimeBySpeed with Percentage as a decimal fraction. It returns false once the
 * release is unavailable, and the target argument is not used.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 设置普攻经过时间
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("6_数据/设置普攻经过时间")]
    public class NPChangeAtkPassTime : NPImpactData
    {
        [CustomLabel("百分比:小数")]
        public float Percentage;

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (battleField.UnAvailableSkill(releaseID))
            {
                return false;
            }
            DData releaseData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = releaseData.Query<SkillData>(SkillHelper.SkillData);
            // A missing skill data or unit skips the call, and the node still returns true.
            skillData?.Unit?.AtkComponent.SetPassTimeBySpeed(Percentage);
            await ETTask.CompletedTask;
            return true;
        }
    }
}

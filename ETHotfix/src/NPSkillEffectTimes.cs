/*
 * Caps how often a skill's effect can take hold in one battle: each execution counts one use
 * against the owning unit's battle data, and once that count reports over the limit the current
 * release is flagged as disabled.
 */
using System;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    //技能生效次数
    [Serializable]
    [NPBehave.NodeMenuLabel("技能整场生效次数")]
    public class NPSkillEffectTimes : NPImpactData
    {
        protected override void OnInit()
        {
            IsSelfTarget = true;
        }

        [CustomLabel("生效次数（默认1）")]
        public int Value;

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null) { return true; }
            // A Value of zero or less falls back to 1, so an unset field still allows one effect.
            int maxTimes = Value > 0 ? Value : 1;
            if (RuntimeTree.SubUnit?.BattleData != null)
            {
                var overLimit = RuntimeTree.SubUnit.BattleData.UpdateSkillEffectTimes(RuntimeTree.SkillConfig.Id, maxTimes, 1, false);
                if (overLimit)
                {
                    if (UnAvailable) { return false; }
                    var releaseData = battleField.SkillRelease.Get(releaseID);
                    var skillData = releaseData.Query<SkillData>("SkillData");
                    skillData.GetReleaseData(false).SetBoolean("Disable",true);
                }
            }
            return true;
        }
    }
}

/*
 * Adds a skill to the target unit when a behaviour-tree node runs. Execute first finds a skill
 * config, either from SkillId or by exporting one from the behaviour tree named by BehaveId.
 * CustomTarget can then swap that config for the one already held by the tree's own unit or by the
 * target's master. The skill is added through the target's SkillComponent in one of three ways,
 * and the tree's unit Id is written into the new skill's release data. OnInit copies IsSelf into
 * IsSelfTarget before Execute runs.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 技能-添加技能 
    // 1. 添加行为树
    // 2. 添加技能
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("6_数据/添加技能")]
    public class NPAddSkill : NPImpactData
    {
        [CustomLabel("技能ID")]
        public int SkillId;
        [CustomLabel("行为树ID")]
        public string BehaveId;
        /// <summary>
        /// Only 1 and 4 change Execute: 1 looks the skill up on the unit running this tree, and 4
        /// looks it up on the unit whose Id is the target's MasterID. Any other value keeps the
        /// config found from SkillId or BehaveId.
        /// </summary>
        [Popup(new[] { 0, 1, 4 }, new[] { "无", "释放者", "召唤者" })]
        [CustomLabel("同步目标技能")]
        public int CustomTarget;
        /// <summary>
        /// When true, the config object itself goes to AddSkillData, even in the BehaveId case,
        /// instead of its Id or the behaviour tree.
        /// </summary>
        [CustomLabel("不包含关联技能")]
        public bool NoChild;
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }
        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // Missing, dead or skill-less targets are skipped but still return true, so the tree
            // carries on.
            if (target == null || target.IsDie || target.SkillComponent == null)
            {
                return true;
            }
            UnitSkillConfig skillConfig = null;
            // A positive SkillId wins over BehaveId. With SkillId 0 and an empty BehaveId the
            // config stays null, and the error below is logged.
            if (SkillId > 0) skillConfig = UnitSkillConfigCategory.Instance.GetSkill(SkillId);
            else if (!string.IsNullOrEmpty(BehaveId)) skillConfig = BehaviourComponent.Instance.ExportSkillConfig(BehaveId);
            if (skillConfig == null)
            {
                Log.Error($"[{UnitHelper.Instance.GetUnitTopName(target.UnitId)}]尝试添加不存在的技能: {SkillId} {BehaveId}");
                return true;
            }
            SkillData oriSkill = null;
            // The lookup uses MainID, not Id.
            if (CustomTarget == 1) oriSkill = RuntimeTree.SubUnit.SkillComponent?.GetSkillData(skillConfig.MainID);
            else if (CustomTarget == 4)
            {
                var masterUnit = battleField.GetUnit(target.UnitData.MasterID, true);
                if (masterUnit != null)
                {
                    oriSkill = masterUnit.SkillComponent?.GetSkillData(skillConfig.MainID);
                }
            }
            // When the source unit holds this skill, its config replaces the looked-up one, so the
            // added skill follows the source's copy.
            if (oriSkill != null) skillConfig = oriSkill.Config;
            SkillData newSkill;
            if (NoChild)
            {
                newSkill = target.SkillComponent.AddSkillData(skillConfig);
            }
            //如果不是复制技能，而是使用行为树
            else if (oriSkill == null && !string.IsNullOrEmpty(BehaveId))
            {
                newSkill = target.SkillComponent.AddBehave(BehaveId);
            }
            else
            {
                // Covers both a copied skill and a plain SkillId, adding by the config's Id.
                newSkill = target.SkillComponent.AddSkillData(skillConfig.Id);
            }
            // Stores the unit running this tree as FromUnitId on the new skill. A null result from
            // any add call skips this silently.
            newSkill?.GetReleaseData()?.SetLong(SkillHelper.FromUnitId, RuntimeTree.SubUnit.Id);
            return true;
        }
    }
}

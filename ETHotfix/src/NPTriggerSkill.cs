/*
 * Fires a skill trigger point on the unit running this tree. Execute casts RefTriggerType to the
 * RefTriggerType enum and passes it, with the release id and the target, to that unit's
 * SkillComponent.OnTriggerSkill. A null target skips the call, and the node always returns true.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 触发技能
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("5_流程/触发技能时机")]
    public class NPTriggerSkill : NPImpactData
    {
        [Popup("GetRefTriggerType", true)]
        [CustomLabel("触发时机点")]
        public int RefTriggerType;
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        public PopupValues<int> GetRefTriggerType => BehaviourHelper.GetRefTriggerType();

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
            // The trigger runs on the tree's own unit; the target only goes along as an argument,
            // and a missing SkillComponent skips the call.
            RuntimeTree.SubUnit.SkillComponent?.OnTriggerSkill((RefTriggerType)RefTriggerType, releaseID, target);
            return true;
        }
    }
}

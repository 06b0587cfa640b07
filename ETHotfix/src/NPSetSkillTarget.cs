/*
 * Impact node that moves the runtime tree's position to the target's position, and reports through
 * IsChangePos that it changes position.
 */
using System;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("98_废弃/设置技能目标")]
    public class NPSetSkillTarget : NPImpactData
    {
        protected override bool IsChangePos => true;

        public override async ETModel.ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (UnAvailable)
            {
                return false;
            }

            // A dead or missing target leaves the position unchanged and still counts as success.
            if (target == null || target.IsDie)
            {
                return true;
            }

            this.RuntimeTree.SetPosition(target.Position);

            return true;
        }
    }
}

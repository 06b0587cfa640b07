using System;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// 守卫态
    /// </summary>
    [Serializable]
    [NodeMenuLabel("98_废弃/巨盾守卫")]
    public class NPGuardianForm : NPImpactData
    {
        [CustomLabel("持续时间")]
        public float time;

        /// <summary>
        /// Holds the motion overrides and forced targeting for `time` seconds, then restores them;
        /// returns false when the skill is cancelled before or during the wait.
        /// </summary>
        public override async ETModel.ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (battleField.UnAvailableSkill(releaseID))
            {
                return false;
            }

            var dData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = dData.Query<SkillData>("SkillData");

            // Forcing happens before the wait so that selected enemies lock onto this unit for the
            // whole duration.
            DoForce(battleField, releaseID, skillData);
            skillData.Unit.UnitData.BattleData.SetOther("Motion_Idle", "Idle2");
            skillData.Unit.UnitData.BattleData.SetOther("Motion_Move", "Move2");
            // Re-entering the current state replays it so the new idle motion shows at once; a
            // moving unit picks up the override on its next state change.
            if (skillData.Unit.UnitState == UnitState.Idle)
            {
                skillData.Unit.SetUnitState(skillData.Unit.UnitState, null, true);
            }
            // On cancel during the wait the force and motion overrides are undone all the same, and
            // the node fails.
            await skillData.BattleField.FrameTimer.WaitAsync(FixHelper.MilliSec((Fix64)this.time));

            bool available = !battleField.UnAvailableSkill(releaseID);

            CancelForce(battleField, skillData);

            skillData.Unit.UnitData.BattleData.SetOther("Motion_Idle", string.Empty);
            skillData.Unit.UnitData.BattleData.SetOther("Motion_Move", string.Empty);
            // Only states up to Attack are refreshed, so states after Attack keep their current
            // animation until they change.
            if (skillData.Unit.UnitState <= UnitState.Attack)
            {
                skillData.Unit.SetUnitState(skillData.Unit.UnitState, null, true);
            }
            await ETModel.ETTask.CompletedTask;
            return available;
        }

        /// <summary>
        /// The target array is disposed here after use, so it must not be kept past this call.
        /// </summary>
        private void DoForce(BaseBattleField battleField, long releaseID, SkillData skillData)
        {
            var targets = skillData.Deployer.GetSelectTargets(releaseID);
            if (targets != null)
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    var target = battleField.GetUnit(targets[i]);
                    if (target == null || target.IsDie)
                    {
                        continue;
                    }

                    battleField.FightComponent.ForceUpdateUnitEnemy(target, skillData.UnitIID, true);
                }
                targets.Dispose();
            }
        }

        /// <summary>
        /// Only releases attackers whose forced target is still this unit; an attacker forced by
        /// another source keeps its lock.
        /// </summary>
        private void CancelForce(BaseBattleField battleField, SkillData skillData)
        {
            var fd = battleField.FightComponent.GetFightDistance(skillData.UnitIID);
            if (fd != null)
            {
                var attackerIds = fd.GetAllAttackedList();
                // Iterates backward because releasing a force may remove the entry from the
                // attacked list.
                for (int i = attackerIds.Count - 1; i >= 0; i--)
                {
                    var attacker = battleField.GetUnit(attackerIds[i]);
                    if (attacker == null || attacker.IsDie || battleField.FightComponent.GetUnitForceTarget(attacker) != skillData.UnitIID)
                    {
                        continue;
                    }

                    battleField.FightComponent.ForceUpdateUnitEnemy(attacker, 0L, false);
                }
            }
        }
    }
}

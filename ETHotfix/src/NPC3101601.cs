/*
 * Behaviour tree impact node that drives the target unit along a fixed multi-leg path while a
 * per-frame battlefield action, registered for the whole run, calls SkillHelper.MoveUpdateAction.
 * Execute publishes that action, awaits DoTask and then undoes DoTask's setup, unregisters the
 * action and returns the pooled dictionary the action used. DoTask chains Move calls, and any Move
 * returning false ends the path early. Each Move step writes the previous and current positions
 * under "Charge_LastMovePos" and "Charge_MovePos" in the runtime tree's data, which the update
 * action can read through the tree it is given.
 */
using System;
using System.Collections.Generic;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("99_自定义/麋鹿骑士-横冲直撞")]
    public class NPC3101601 : NPImpactData
    {
        [CustomLabel("数据")]
        public MoveData Data = new MoveData();

        [CustomLabel("是否释放者")]
        public bool IsSelf;

        [SerializeReference]
        [Reference]
        public NPGetSkillTarget SelectData = new NPGetSkillTarget();

        /// <summary>
        /// Registers the buff ids of both BuffList and BackBuffList with the runtime tree, and
        /// skips either list when it is null.
        /// </summary>
        protected override void OnInit()
        {
            this.IsSelfTarget = this.IsSelf;
            var list = this.Data.BuffList?.List;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var buff = list[i];
                    ETModel.SingleComponent<SkillHelper>.Instance.InitBuffId(this.RuntimeTree, buff, false);
                }
            }

            list = this.Data.BackBuffList?.List;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var buff = list[i];
                    ETModel.SingleComponent<SkillHelper>.Instance.InitBuffId(this.RuntimeTree, buff, false);
                }
            }
        }

        /// <summary>
        /// Returns false only when the node is unavailable on entry; a null target counts as
        /// success with nothing done.
        /// </summary>
        public override async ETModel.ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (UnAvailable)
            {
                return false;
            }
            if (target == null)
            {
                return true;
            }
            ETRuntimeTree runtimeTree = this.RuntimeTree;

            // Both keys start at the same point, so the first update sees no previous position
            // that differs from the current one.
            runtimeTree.DData.Set("Charge_LastMovePos", target.Position);
            runtimeTree.DData.Set("Charge_MovePos", target.Position);

            // One pooled dictionary is captured by the closure and shared by every update call, so
            // it is released only after the action has been removed.
            Dictionary<long, Fix64> updateDict = ETModel.Pools.GetDict<long, Fix64>();
            Action<SubUnit> updateAction = (a) =>
            {
                ETModel.SingleComponent<SkillHelper>.Instance.MoveUpdateAction(runtimeTree, Data, a, this.SelectData, updateDict);
            };
            // A fresh id pairs the Add and Remove publishes, so only this run's action is removed.
            long actionId = battleField.IDGenerater.Get();
            battleField.MsgManager.Publish("AddBattleUpdateAction", actionId, updateAction);

            // DoTask returning early on cancel still reaches the removal and pool release below,
            // and the bar, selectability and AI come back.
            await DoTask(target, releaseID);
            target.ReleaseCanSelect();
            target.RefreshCustomAI(false);
            target.BarComponent?.ShowBar(true);

            battleField.MsgManager.Publish("RemoveBattleUpdateAction", actionId);

            ETModel.Pools.Release(updateDict);

            await ETModel.ETTask.CompletedTask;

            return true;
        }

        /// <summary>
        /// Hides the bar, makes the unit selectable, switches on its custom AI and puts it in the
        /// Run state. Every early return leaves this setup for Execute to undo.
        /// </summary>
        private async ETModel.ETTask DoTask(SubUnit target, long releaseID)
        {
            target.BarComponent?.ShowBar(false);
            target.AddCanSelect();
            target.RefreshCustomAI(true);
            target.SpineBone?.Play("Move4");
            target.SetUnitState(UnitState.Run);

            // The optional delay is aborted when the timer wait reports failure or the node
            // becomes unavailable during it.
            if (Data.DelayTime > 0)
            {
                bool wait = await target.BattleField.FrameTimer.WaitAsync(FixHelper.MilliSec(Data.DelayTime));
                if (!wait) return;
                if (UnAvailable)
                {
                    return;
                }
            }

            Fix64 speed = Data.Speed;
            int campType = (int)target.BattleType;

            // 各位置
            Fix64 left = Fix64.New(-10);
            // Without an enemy castle, up and down both equal the center lane, so the lane jump
            // below is skipped.
            Fix64 right = target.RightLimit;
            Fix64 center = ETModel.SingleComponent<MapComponent>.Instance.GetLaneY(4, true, target.BattleField);
            var enemyCastle = target.EnemyCastle;
            Fix64 up = enemyCastle != null ? ETModel.SingleComponent<MapComponent>.Instance.GetLaneY(9, true, target.BattleField) : center;
            Fix64 down = enemyCastle != null ? ETModel.SingleComponent<MapComponent>.Instance.GetLaneY(0, true, target.BattleField) : center;
            // 回城时的Z轴坐标
            Fix64 castleZ = ETModel.SingleComponent<MapComponent>.Instance.GetWorldZ(5f + ETModel.SingleComponent<MapComponent>.Instance.GetBattleHeight(campType), campType);

            Fix64 startZ = target.Position.z;
            // One frame passes before the first leg, and the result of this wait is not checked.
            await target.BattleField.FrameTimer.WaitAsync(1);

            if (enemyCastle != null)
            {
                // The first leg ends one unit past the castle's x along its Forward; with castle x
                // 20 and Forward -1 it ends at x 19. startZ then becomes castleZ, so the next leg
                // has no Z change.
                bool succ = await Move(target, Fix3.New(enemyCastle.Position.x + Fix64.one * enemyCastle.Forward, up, castleZ), speed, releaseID, true, startZ);
                if (!succ) return;
                startZ = castleZ;
            }

            bool succ1 = await Move(target, Fix3.New(left, up, castleZ), speed, releaseID, true, startZ);
            if (!succ1) return;

            // 飞行动画
            target.SpineBone?.Play("Move2");
            // The jump from the up lane to the down lane is instant, with no interpolation and no
            // frame wait.
            if (up != down)
            {
                target.Position = Fix3.New(left, down);
                target.RefreshPos();
            }

            if (enemyCastle != null)
            {
                // These legs pass no isBackCastle flag, so Move does not lock Z on them.
                bool succ2 = await Move(target, Fix3.New(enemyCastle.Position.x, down), speed, releaseID);
                if (!succ2) return;
            }

            bool succ3 = await Move(target, Fix3.New(right, center), speed, releaseID);
            if (!succ3) return;

            // After the last leg the unit turns, pauses 200 ms and, when AnimName is set, clears
            // the Motion_Move override before going Idle.
            target.SetFlipX(true);
            bool wait2 = await target.BattleField.FrameTimer.WaitAsync(200);
            if (!wait2) return;
            if (!string.IsNullOrEmpty(Data.AnimName))
            {
                target.BattleData.SetOther("Motion_Move", string.Empty);
            }
            target.SetUnitState(UnitState.Idle, null, true);
        }

        /// <summary>
        /// Linear interpolation from the current position to endPos. passTime grows by 0.2 per
        /// frame, so with distance 10 (as given by magnitude2) and speed 5, totalTime is 2 and
        /// progress rises by 0.1 per frame, reaching endPos on the tenth step. Returns false when
        /// the node becomes unavailable or a frame wait fails.
        /// </summary>
        private async ETModel.ETTask<bool> Move(SubUnit target, Fix3 endPos, Fix64 speed, long releaseID, bool isBackCastle = false, Fix64 startZ = default)
        {
            Fix3 startPos = target.Position;
            Fix3 chgPos = endPos - startPos;
            Fix64 totalTime = chgPos.magnitude2 / speed;
            Fix64 passTime = Fix64.zero;
            var runtimeTree = this.RuntimeTree;

            // Z轴仅回家有时需修改
            Fix64 chgZ = Fix64.zero;
            if (isBackCastle)
            {
                chgZ = endPos.z - startZ;
            }

            var battleField = target.BattleField;
            Fix3 movePos = startPos;
            while (true)
            {
                if (UnAvailable) return false;
                passTime += 0.2f;
                Fix64 progress = passTime / totalTime;
                // The clamp makes the last step land exactly on endPos even when 0.2 does not
                // divide totalTime.
                if (progress > Fix64.one) progress = Fix64.one;
                var cur = startPos + chgPos * progress;
                runtimeTree.DData.Set("Charge_LastMovePos", movePos);
                runtimeTree.DData.Set("Charge_MovePos", cur);
                movePos = cur;
                // Faces left whenever the new x is smaller than the current one.
                target.SetFlipX(cur.x < target.Position.x);
                target.RefreshBefore(cur);
                if (isBackCastle)
                {
                    // Z eases from startZ toward endPos.z in step with progress, instead of
                    // jumping.
                    target.MoveComponent?.LockZ(startZ + chgZ * progress);
                }
                // Breaks after applying the final position, so no frame is spent waiting at the
                // end of the leg.
                if (progress >= Fix64.one) break;

                bool succ = await target.BattleField.FrameTimer.WaitAsync(1);
                if (!succ) return false;
            }

            return true;
        }
    }
}

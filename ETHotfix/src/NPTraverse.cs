/*
 * Walks a set of units one per pass, so each pass sends a single target to the nodes after this
 * one. DoArray runs each time the tree enters the node. From the second entry onward it first
 * calls EndArray to close the previous pass: this counts it, waits Time, and decides whether to
 * continue. It then calls StartArray to choose the next target and write it into the tree's DData
 * as the impact target. The cap on passes comes from RefreshAtkNum and lives in the release data
 * as MaxAtkIndex, while AtkIndex counts passes. The private fields carry progress between entries
 * until OnStop clears them.
 */
namespace ETHotfix
{
    using System.Collections.Generic;
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 遍历
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("5_流程/遍历单位")]
    public class NPTraverse : NPImpactData
    {
        [CustomLabel("是否异步")]
        public bool IsAsync;
        [CustomLabel("间隔时长")]
        public float Time;
        [CustomLabel("遍历数量")]
        public int Count;
        [CustomLabel("不可以重复")]
        public bool CantRepeat;
        [CustomLabel("跳过死亡单位")]
        public bool JumpDead;
        [CustomLabel("击杀最大添加数量")]
        public int KillAddNum;
        [CustomLabel("击杀后伤害比例")]
        public float KillDamage;
        [CustomLabel("是否循环")]
        public bool IsLoop;

        /// <summary>
        /// Set once RefreshAtkNum has stored a cap, so StartArray does not recompute it on every
        /// pass; EndArray still refreshes it each time.
        /// </summary>
        bool m_IsInit;
        bool m_IsStart;
        /// <summary>
        /// Whether the current round found a usable target; EndArray stops the traversal when it is
        /// false.
        /// </summary>
        bool m_ExistTarget;
        /// <summary>
        /// Next position in the targets array. It stays 0 while targets come from the tree's impact
        /// target, and EndArray uses that to tell the two modes apart.
        /// </summary>
        int m_Index;

        /// <summary>
        /// 这条线 运行过程中 true为成功 ,失败时 也为成功 失败 需要修改为 false
        /// </summary>
        protected override bool IsTraverseNode { get => true; }
        public override bool IsArray { get => true; }
        protected override Action.Result SetResult(Action.Result result, bool isStop = true)
        {
            // Always passes isStop false, whatever the caller asked for.
            return base.SetResult(result, false);
        }
        /// <summary>
        /// Clears all progress so the next run starts at the first target and rebuilds the cap.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            m_IsInit = false;
            m_IsStart = false;
            m_ExistTarget = false;
            m_Index = 0;
        }
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            ResetOnNewTree();
            bool isSuccess = true;
            if (m_IsStart) // 只有第二次开始进来的时候 进行结束
            {
                isSuccess = await EndArray(battleField, releaseID, targets, false);//这里先判断是否能结束循环 
            }
            m_IsStart = true;
            //isSuccess 前置 必须 为true 执行
            if (isSuccess)
            {
                isSuccess = await StartArray(battleField, releaseID, targets); // 开始循环执行运算
            }
            return isSuccess;
        }

        /// <summary>
        /// Cap = Count plus up to KillAddNum extra passes for kills recorded in the tree. For
        /// example, Count 3, KillAddNum 2 and KillNum 5 give 3 + min(2, 5) = 5. When Count is 0 no
        /// cap is stored, and with IsLoop that is logged as an error.
        /// </summary>
        private void RefreshAtkNum(BaseBattleField battleField, long releaseID)
        {
            ETRuntimeTree ownRuntimeTree = RuntimeTree;
            DData releaseData = battleField.SkillRelease.Get(releaseID);
            if (Count > 0)
            {
                int maxNum = Count;
                if (KillAddNum > 0)
                {
                    int killNum = ownRuntimeTree.DData.QueryInt(ImpactDataKey.KillNum);
                    maxNum += Mathf.Min(KillAddNum, killNum);
                }
                releaseData.SetInt(SkillHelper.MaxAtkIndex, maxNum);
                if (!m_IsInit)
                {
                    m_IsInit = true;
                }
            }
            else if (IsLoop)
            {
                Log.Error("NPTraverse 设置了循环，但是没有设置上限！");
            }
        }

        public async ETTask<bool> StartArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            if (UnAvailable) return false;
            if (!m_IsInit)
            {
                RefreshAtkNum(battleField, releaseID);
            }
            //目标重置参数
            ETRuntimeTree ownRuntimeTree = RuntimeTree;

            //每次提前计算出 循环执行的 总次数 
            DData releaseData = battleField.SkillRelease.Get(releaseID);
            int atkNum = releaseData.QueryInt(SkillHelper.AtkIndex);
            int maxAtkNum = releaseData.QueryInt(SkillHelper.MaxAtkIndex);
            // At the start of a round, the no-repeat record is created once from maxAtkNum and
            // kept in the tree's DData. Later rounds reuse whatever it already holds.
            if (m_Index == 0)
            {
                m_ExistTarget = false;
                if (CantRepeat)
                {
                    var hasUnitRecord = ownRuntimeTree.DData.ContainsKey(ImpactDataKey.TraverseUnitRecord);
                    if (!hasUnitRecord) ownRuntimeTree.DData.Set(ImpactDataKey.TraverseUnitRecord, LongArray.Create(maxAtkNum));
                }
            }
            // Null unless CantRepeat created it, or it already exists in the tree's DData.
            LongArray existUnits = ownRuntimeTree.DData.Query<LongArray>(ImpactDataKey.TraverseUnitRecord);
            long targetId;
            //前置技能目标 赋值
            if (ownRuntimeTree.DData.QueryBoolean(ImpactDataKey.ImpactTarget)) //当前 NPTraverse 没有前置节点 所有前置是 NPCheckSkillRelease 这个还剩下2个检查节点 会过第一关 检测失败会回到 当前
            {
                // Single-target mode: the target comes from an earlier node, and a dead or already
                // visited unit ends the pass.
                targetId = ownRuntimeTree.DData.QueryLong(ImpactDataKey.Target);
                SubUnit unit = battleField.GetUnit(targetId);
                if (JumpDead)
                {
                    if (unit == null || unit.IsDie)
                    {
                        return await EndArray(battleField, releaseID, targets, true);
                    }
                }
                if (existUnits != null)
                {
                    if (existUnits.Contains(targetId))
                    {
                        return await EndArray(battleField, releaseID, targets, true);
                    }
                    else
                    {
                        existUnits.Add(targetId);
                    }
                }
            }
            else
            {
                // Array mode: an empty array, or running past the end without IsLoop, ends the
                // traversal.
                if (targets == null || targets.Length <= 0) return await EndArray(battleField, releaseID, targets, true);
                if (m_Index >= targets.Length)
                {
                    if (IsLoop)
                    {
                        m_Index = 0;
                    }
                    else
                    {
                        return await EndArray(battleField, releaseID, targets, true);
                    }
                }
                targetId = targets[m_Index++];
                // Skips forward over dead units when JumpDead is set, and over units already
                // recorded. With IsLoop the scan wraps to index 0 at most once per call, so a list
                // with no usable unit ends instead of spinning.
                if (existUnits != null || JumpDead)
                {
                    var isLoop = IsLoop;
                    while (true)
                    {
                        bool isCanUse = true;
                        SubUnit unit = battleField.GetUnit(targetId);
                        if (JumpDead)
                        {
                            if (unit == null || unit.IsDie)
                            {
                                isCanUse = false;
                            }
                        }
                        if (isCanUse && (existUnits == null || !existUnits.Contains(targetId)))
                        {
                            break;
                        }
                        else
                        {
                            if (m_Index >= targets.Length)
                            {
                                if (isLoop)
                                {
                                    isLoop = false;
                                    m_Index = 0;
                                }
                                else
                                {
                                    return await EndArray(battleField, releaseID, targets, true);
                                }
                            }
                            targetId = targets[m_Index++];
                        }
                    }
                    // Records the chosen unit so later passes cannot pick it again.
                    existUnits?.Add(targetId);
                }
            }
            m_ExistTarget = true; //存在目标

            //击杀后增加伤害比
            if (Count == atkNum - 1 && KillDamage > 0)
            {
                // Applies when AtkIndex equals Count + 1, scaling damage by KillDamage percent: a
                // damage of 200 with KillDamage 150 becomes 200 × 150 / 100 = 300.
                Fix64 damage = releaseData.QueryFix64(SkillHelper.SkillDamage);
                damage *= KillDamage / Fix64.hundred;
                releaseData.SetFix64(SkillHelper.SkillDamage, damage);
            }
            //再次设置为NPTraverse 遍历出 目标反向修改 为 节点使用
            ownRuntimeTree.DData.SetLong(ImpactDataKey.Target, targetId);
            // Downstream nodes read this target. EndArray clears the flag in array mode so the
            // next StartArray does not treat it as a fixed single target.
            ownRuntimeTree.DData.SetBoolean(ImpactDataKey.ImpactTarget, true);

            //如果异步，修改计次，转移id
            if (IsAsync)
            {
                // Counts one more running async task, which NPWaitTraverseTask waits on, and gives
                // it a fresh task list.
                ownRuntimeTree.DData.AddInt(ImpactDataKey.TraverseTaskCount);
                ownRuntimeTree.DData.Set(ImpactDataKey.TraverseTask, new List<NPImpactData>());
                releaseData.SetBoolean(SkillHelper.NoCheckAtkIndex, true); //不能检查是否有效 无论有效与否 多线成功 都不会改变计次
            }
            return true;
        }

        /// <summary>
        /// Closes one pass. It returns true when DoArray should start another and false when the
        /// traversal is over. isJump is true when StartArray ended early without a target, so no
        /// async task is started.
        /// </summary>
        public async ETTask<bool> EndArray(BaseBattleField battleField, long releaseID, LongArray targets, bool isJump)
        {
            if (UnAvailable) return false;
            ETRuntimeTree ownRuntimeTree = RuntimeTree;
            DData releaseData = battleField.SkillRelease.Get(releaseID);
            // m_Index 0 means single-target mode, or that no array target has been taken yet.
            bool enterFirst = m_Index == 0;

            if (IsAsync && !isJump)
            {
                long targetId = ownRuntimeTree.DData.QueryLong(ImpactDataKey.Target);
                // Runs without awaiting, so later passes do not wait for this one to finish.
                DoMultiTask(targetId, enterFirst).Coroutine();
            }

            RefreshAtkNum(battleField, releaseID);
            int atkNum = releaseData.QueryInt(SkillHelper.AtkIndex);
            int maxAtkNum = releaseData.QueryInt(SkillHelper.MaxAtkIndex);

            if (!enterFirst)
            {
                ownRuntimeTree.DData.SetBoolean(ImpactDataKey.ImpactTarget, false);
            }
            // AtkIndex is read before this pass is added to it. With a cap of 3, a value of 2
            // carries on and becomes 3, and the next call sees 3 >= 3 and finishes.
            if ((Count > 0 && atkNum >= maxAtkNum) || !m_ExistTarget)  //先计次 在判断是否有效
            {
                // Marks the count as done on the tree's MainData and pins AtkIndex to the cap, so
                // a stop caused by a missing target also reads as a full count.
                ownRuntimeTree.MainData.SetBoolean(ImpactDataKey.TraverseCountDone, true);//这个地方无论成不成功 直接计数
                if (Count > 0 && !battleField.UnAvailableSkill(releaseID)) releaseData.SetInt(SkillHelper.AtkIndex, maxAtkNum);
                return false;
            }
            // The wait between passes happens only when the traversal is going on.
            if (Time > 0) await battleField.FrameTimer.WaitAsync(FixHelper.MilliSec(Time));
            if (Count > 0 && !battleField.UnAvailableSkill(releaseID)) releaseData.AddInt(SkillHelper.AtkIndex);

            // A looping traversal is stopped only by the cap check above or by running out of
            // usable targets.
            if (IsLoop) return true;

            //针对非自动生成targets类型的，如果第一次不存在，后续也不存在，赋值之后遍历统一个目标
            //自动生成targets的遍历赋值是每次一个，所以会出现当次不成功，后续会成功的情况
            if (m_Index == 0)
            {
                // A single fixed target is visited once, then the count is pinned to the cap.
                if (Count > 0 && !battleField.UnAvailableSkill(releaseID)) releaseData.SetInt(SkillHelper.AtkIndex, maxAtkNum);
                return false;
            }
            if (UnAvailable) return false;
            // The last array entry has been used, so the traversal ends with the count pinned to
            // the cap.
            if (targets != null && m_Index >= targets.Length)
            {
                if (Count > 0) releaseData.SetInt(SkillHelper.AtkIndex, maxAtkNum);
                return false;
            }
            return true;
        }
    }
}

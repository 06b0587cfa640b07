using System;
using System.Collections.Generic;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// The base of the skill nodes. Started by its tree, a node works out its targets and awaits
    /// DoArray, then hands the result to its parent: a node that takes the array (IsArray) gets the
    /// skill's target group as it is; any other gets the tree owner when it is self-targeted, the
    /// unit a traversal hands on (ImpactTarget), or else the target group. While an async
    /// traversal collects its body (TraverseTask), a node is recorded instead and run later for
    /// that traversal's target (DoMultiTask).
    /// </summary>
    [Serializable]
    public abstract class NPImpactData : NPBehave.Action
    {
        [NonSerialized]
        private NPBehave.RuntimeTree m_LastTree;

        /// <summary>
        /// Set by OnInit of the nodes whose effect is on the tree owner.
        /// </summary>
        protected bool IsSelfTarget;

        public ETRuntimeTree RuntimeTree => this.OwnerRuntimeTree as ETRuntimeTree;

        public BaseBattleField BattleField => this.RuntimeTree?.BattleField;

        public long ReleaseId => this.RuntimeTree?.ReleaseId ?? 0;

        public virtual bool IsArray => false;

        protected virtual bool IsChangePos => false;

        protected virtual bool IsChangeTargets => false;

        protected virtual bool IsTraverseNode => false;

        /// <summary>
        /// True once the tree has stopped or the release has ended or been cancelled.
        /// </summary>
        public bool UnAvailable
        {
            get
            {
                ETRuntimeTree tree = this.RuntimeTree;
                return tree == null || !tree.IsRunning || tree.BattleField.UnAvailableSkill(tree.ReleaseId);
            }
        }

        public override void SetRoot(NPBehave.RuntimeTree tree, Container parent)
        {
            base.SetRoot(tree, parent);
            this.OnInit();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// Runs OnStop when the node is first run by another tree than the one it ran in before.
        /// </summary>
        protected void ResetOnNewTree()
        {
            if (this.m_LastTree != this.OwnerRuntimeTree)
            {
                this.m_LastTree = this.OwnerRuntimeTree;
                this.OnStop();
            }
        }

        protected override void DoStart()
        {
            this.Run().Coroutine();
        }

        protected override void DoStop()
        {
            base.DoStop();
            this.OnStop();
        }

        private async ETVoid Run()
        {
            ETRuntimeTree tree = this.RuntimeTree;
            List<NPImpactData> collecting = tree.DData.Query<List<NPImpactData>>(ImpactDataKey.TraverseTask);
            if (collecting != null && !this.IsTraverseNode)
            {
                collecting.Add(this);
                this.SetResult(Result.SUCCESS);
                return;
            }

            bool success = false;
            LongArray single = null;
            try
            {
                if (!this.UnAvailable)
                {
                    LongArray targets = tree.Targets;
                    long id = this.IsArray ? 0
                        : this.IsSelfTarget ? tree.SubUnit.Id
                        : tree.DData.QueryBoolean(ImpactDataKey.ImpactTarget) ? tree.DData.QueryLong(ImpactDataKey.Target) : 0;
                    if (id != 0)
                    {
                        targets = single = LongArray.Create(1);
                        single.Add(id);
                    }
                    success = await this.DoArray(tree.BattleField, tree.ReleaseId, targets);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            single?.Dispose();
            if (this.IsActive)
            {
                this.SetResult(success ? Result.SUCCESS : Result.FAILED);
            }
        }

        /// <summary>
        /// Hands the result to the parent: with isStop the node is done, else it stays active to be
        /// entered again.
        /// </summary>
        protected virtual Result SetResult(Result result, bool isStop = true)
        {
            if (isStop)
            {
                this.Stopped(result == Result.SUCCESS);
            }
            else
            {
                this.Yielded(result == Result.SUCCESS);
            }
            return result;
        }

        public virtual ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            return this.D_ExecuteArray(battleField, releaseID, targets);
        }

        /// <summary>
        /// Runs Execute for each target in turn (once with null when there is none) and stops at the
        /// first that fails. It walks a copy, since Execute may replace the group.
        /// </summary>
        protected async ETTask<bool> D_ExecuteArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            if (targets == null || targets.Length == 0)
            {
                return await this.DoTarget(battleField, releaseID, null);
            }
            LongArray ids = targets.Copy();
            try
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!await this.DoTarget(battleField, releaseID, battleField.GetUnit(ids[i])))
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                ids.Dispose();
            }
        }

        protected async ETTask<bool> DoTarget(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (this.UnAvailable)
            {
                return false;
            }
            return await this.Execute(battleField, releaseID, target);
        }

        public virtual async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            return true;
        }

        /// <summary>
        /// Awaits a detached part of the node; the tree counts it as a child task (ChildWaitCount)
        /// until it ends.
        /// </summary>
        protected async ETTask DoSub(BaseBattleField battleField, ETTask<bool> task, long releaseId)
        {
            DData data = this.RuntimeTree.DData;
            data.AddInt(ImpactDataKey.ChildWaitCount);
            try
            {
                await task;
            }
            finally
            {
                data.AddInt(ImpactDataKey.ChildWaitCount, -1);
            }
        }

        /// <summary>
        /// Runs the nodes that an async traversal recorded for one of its targets, in order until one
        /// fails, then counts the traversal's task as done.
        /// </summary>
        protected async ETTask DoMultiTask(long targetId, bool enterFirst)
        {
            ETRuntimeTree tree = this.RuntimeTree;
            List<NPImpactData> nodes = tree.DData.Query<List<NPImpactData>>(ImpactDataKey.TraverseTask);
            tree.DData.Remove(ImpactDataKey.TraverseTask);
            LongArray target = LongArray.Create(1);
            target.Add(targetId);
            try
            {
                foreach (NPImpactData node in nodes ?? new List<NPImpactData>())
                {
                    if (node.UnAvailable || !await node.DoArray(tree.BattleField, tree.ReleaseId, target))
                    {
                        break;
                    }
                }
            }
            finally
            {
                target.Dispose();
                tree.DData.AddInt(ImpactDataKey.TraverseTaskCount, -1);
            }
        }

        /// <summary>
        /// Replaces the skill's target group, or adds to it; the group takes the array.
        /// </summary>
        protected void SetSkillTargets(LongArray targets, bool isAdd = false)
        {
            ETRuntimeTree tree = this.RuntimeTree;
            tree.Targets = Merge(tree.Targets, targets, isAdd);
        }

        /// <summary>
        /// The same into the tree's cached targets when toCache is set.
        /// </summary>
        protected void SetTargets(bool toCache, LongArray targets, bool isAdd = false)
        {
            if (!toCache)
            {
                this.SetSkillTargets(targets, isAdd);
                return;
            }
            DData data = this.RuntimeTree.DData;
            data.Set(ImpactDataKey.CacheTargets, Merge(data.Query<LongArray>(ImpactDataKey.CacheTargets), targets, isAdd));
        }

        private static LongArray Merge(LongArray current, LongArray targets, bool isAdd)
        {
            if (!isAdd || current == null || current.Array == null)
            {
                return targets;
            }
            if (targets != null && targets != current)
            {
                current.AddRange(targets, true);
                targets.Dispose();
            }
            return current;
        }

        public virtual List<string> GetAllModels()
        {
            return new List<string>();
        }

        public virtual List<string> GetAllBullets()
        {
            return new List<string>();
        }

        public virtual List<string> GetSkins()
        {
            return new List<string>();
        }

        public virtual List<int> GetUnits()
        {
            return new List<int>();
        }

        public virtual Dictionary<int, Dictionary<string, string>> GetSkinUnits()
        {
            return new Dictionary<int, Dictionary<string, string>>();
        }
    }
}

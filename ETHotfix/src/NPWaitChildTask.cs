/*
 * Holds the tree until ChildWaitCount in the tree's DData drops to zero, checking once per
 * frame-timer tick.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 等待子树任务完成
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("5_流程/等待子树任务")]
    public class NPWaitChildTask : NPImpactData
    {
        public override bool IsArray => true;
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            do
            {
                // The wait comes before the check, so the node takes at least one tick even when
                // the count is already zero. It returns false as soon as the node becomes
                // unavailable.
                await battleField.FrameTimer.WaitAsync(1);
                if (UnAvailable) return false;
            }
            while (RuntimeTree.DData.QueryInt(ImpactDataKey.ChildWaitCount) > 0);
            await ETTask.CompletedTask;
            return true;
        }
    }
}

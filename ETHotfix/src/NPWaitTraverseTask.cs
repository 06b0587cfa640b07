/*
 * Holds the tree until TraverseTaskCount in the tree's DData drops to zero; NPTraverse adds one to
 * it for each async pass.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 等待遍历任务完成
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("5_流程/等待遍历任务")]
    public class NPWaitTraverseTask : NPImpactData
    {
        public override bool IsArray => true;
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            do
            {
                // Waits before each check, so at least one tick passes even at zero. It returns
                // false once the node becomes unavailable.
                await battleField.FrameTimer.WaitAsync(1);
                if (UnAvailable) return false;
            }
            while (RuntimeTree.DData.QueryInt(ImpactDataKey.TraverseTaskCount) > 0);
            await ETTask.CompletedTask;
            return true;
        }
    }
}

/*
 * Holds the tree until the target dies, the timeout runs out, or the node becomes unavailable.
 * Death and timeout both return true, and only unavailability returns false.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 等待目标死亡
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("5_流程/等待目标死亡")]
    public class NPWaitTargetDead : NPImpactData
    {
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        [CustomLabel("超时时间")]
        public float TimeOut;

        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // A target that is missing or already dead passes at once.
            if (target == null || target.IsDie)
            {
                return true;
            }
            Fix64 passTime = Fix64.zero;
            while (true)
            {
                if (UnAvailable) return false;
                if (target.IsDie) return true;
                await battleField.FrameTimer.WaitAsync(1);
                // TimeOut of 0 or less waits with no limit.
                if (TimeOut > 0)
                {
                    // Adds a fixed 0.2 per tick, whatever the tick's real length, so TimeOut is
                    // counted in those steps: TimeOut 1 ends after 5 ticks.
                    passTime += 0.2f;
                    if (passTime >= (Fix64)TimeOut) break;
                }
            }
            return true;
        }
    }
}

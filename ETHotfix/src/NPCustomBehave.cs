/*
 * Declares a type-key holder whose only key is None, and a node whose Execute fails only when
 * unavailable and otherwise succeeds without changing anything, whatever Type holds.
 */
using System;
using NPBehave;

namespace ETHotfix
{
    public class CustomBehaveType
    {
        public const int None = 0;
    }

    [Serializable]
    [NodeMenuLabel("99_自定义/自定义")]
    public class NPCustom : NPImpactData
    {
        /// <summary>
        /// The popup offers None as the only choice.
        /// </summary>
        [Popup(new int[] { CustomBehaveType.None },
            new string[] { "无" })]
        [CustomLabel("键")]
        public int Type;

        [CustomLabel("是否释放者")]
        public bool IsSelf;

        protected override void OnInit()
        {
            this.IsSelfTarget = this.IsSelf;
        }

        public override async ETModel.ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (UnAvailable)
            {
                return false;
            }

            // A null target or the None key gives success with no effect.
            if (target == null || Type == CustomBehaveType.None)
            {
                return true;
            }

            await ETModel.ETTask.CompletedTask;

            return true;
        }
    }
}

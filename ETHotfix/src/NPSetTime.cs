/*
 * Accumulator node that overrides DoArray and ignores its targets; it adds addValue to a float
 * stored under Key in the tree's data and returns false once the total reaches overValue.
 */
using System;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("98_废弃/当前树循环中计时间")]
    public class NPSetTime : NPImpactData
    {
        [Popup(new string[] { "", "IsPlasma", "IsTheSky" },
            new string[] { "无", "等离子", "天空领域" })]
        [CustomLabel("键")]
        public string Key = "";

        [CustomLabel("变化时间")]
        public float addValue;

        [CustomLabel("停止时间")]
        public float overValue;

        public override async ETModel.ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, ETModel.LongArray targets)
        {
            // An empty Key makes the node a no-op that succeeds.
            if (string.IsNullOrEmpty(Key))
            {
                return true;
            }

            var runtimeTree = this.RuntimeTree;
            // With addValue 0.5 and overValue 2, the fourth call brings the stored value to 2.0
            // and returns false; the value keeps growing on later calls.
            runtimeTree.DData.SetFloat(Key, runtimeTree.DData.QueryFloat(Key) + addValue);
            if (runtimeTree.DData.QueryFloat(Key) >= overValue)
            {
                return false;
            }

            return true;
        }
    }
}

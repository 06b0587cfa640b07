using System;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// The choices the node editor offers (they are the enums' values), and the node conditions.
    /// </summary>
    public static class BehaviourHelper
    {
        /// <summary>
        /// The effect bind places the editor offers.
        /// </summary>
        public static readonly PopupValues<int> EffectPlaces = Values<MagicPlace>();

        /// <summary>
        /// SkillHelper.CheckPosCheck's kinds: 0 as it is, 1 inside the battlefield, 2 on the land line.
        /// </summary>
        public static readonly PopupValues<int> SkillPosCheckType = new PopupValues<int> { 0, 1, 2 };

        public static PopupValues<string> GetMsgIds => new PopupValues<string> { "", MsgIds.ReleaseCollectionSkill, MsgIds.ReleaseThroneSkill, MsgIds.ReleaseDroneSkill };

        public static PopupValues<int> GetSkillReleasePos() => Values<SkillReleasePos>();

        public static PopupValues<int> GetSkillScope() => Values<SkillScope>();

        public static PopupValues<int> GetRefTriggerType() => Values<RefTriggerType>();

        public static PopupValues<int> GetSummonPos() => Values<SummonPosType>();

        private static PopupValues<int> Values<T>() where T : struct, Enum
        {
            var values = new PopupValues<int>();
            foreach (T value in Enum.GetValues<T>())
            {
                values.Add(Convert.ToInt32(value));
            }
            return values;
        }

        /// <summary>
        /// A node's condition: 0 none, 1 the release deals skill damage.
        /// </summary>
        public static bool CheckNodeCond(ETRuntimeTree tree, int cond)
        {
            return cond != 1 || tree.BattleField.SkillRelease.Get(tree.ReleaseId)?.QueryFix64(SkillHelper.SkillDamage) > Fix64.zero;
        }
    }
}

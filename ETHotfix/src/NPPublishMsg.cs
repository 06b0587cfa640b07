/*
 * Publishes a message through the battle field's MsgManager when the node runs. Three message ids
 * take a custom path: GetTargets picks a trigger unit or a list of target ids according to
 * TriggerTargetType. The static Publish then routes to a per-type Trigger method, which may
 * publish further messages and disposes the list it receives. Any other non-empty key is published
 * directly with zero to four float arguments from Args. The static Publish and Trigger methods are
 * public and take everything they need as arguments.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;
    using Action = NPBehave.Action;

    ///<summary>
    // 发送消息
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("5_流程/发送消息")]
    public class NPPublishMsg : NPImpactData
    {
        /// <summary>
        /// An empty Key makes IsCustom true, which shows CustomKey in the editor.
        /// </summary>
        [Popup("GetMsgIds", true)]
        [CustomLabel("消息ID")]
        public string Key = "";
        [Conditional("IsCustom", BoolTest.ShowIfTrue)]
        [CustomLabel("自定义消息ID")]
        public string CustomKey;
        [Popup(new[] { "", "Self", "Castle", "Targets", "Heros" }, new[] { "默认", "自己", "堡垒", "当前目标组" , "所有英雄" })]
        [CustomLabel("触发目标类型")]
        public string TriggerTargetType;
        /// <summary>
        /// Only the drone path reads this, and there 0 is rejected with an error.
        /// </summary>
        [CustomLabel("持续时长（<0=永久）")]
        public float LastTime;
        [CustomLabel("延时发送")]
        public float Delay;
        [CustomLabel("是否等待")]
        public bool IsWait;

        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "参数列表")]
        public FloatList Args = new FloatList();

        public PopupValues<string> GetMsgIds => BehaviourHelper.GetMsgIds;

        public bool IsCustom => Key == "";

        /// <summary>
        /// When IsWait is set, DoArray has already waited out Delay, so receivers get 0. Otherwise
        /// Delay is passed on. For example, Delay 1.5 with IsWait false publishes 1.5 at once; with
        /// IsWait true it waits 1.5 and then publishes 0.
        /// </summary>
        private float DelayTime
        {
            get
            {
                return IsWait ? 0 : Delay;
            }
        }

        public override bool IsArray { get => true; }
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            string key = Key;
            //如果node中填写了key，则使用node中的key，Delay和笔记等待设置一个
            if (IsWait && Delay > 0)
            {
                // FixHelper.MilliSec converts Delay for the frame timer. A false result from the
                // wait stops the node with false.
                bool result = await battleField.FrameTimer.WaitAsync(FixHelper.MilliSec(Delay));
                if (!result) return false;
            }
            // A non-empty CustomKey overrides Key, whatever Key holds.
            if (!string.IsNullOrEmpty(CustomKey)) key = CustomKey;
            if (IsCustomPublish(key))
            {
                var targetTuple = GetTargets(battleField, releaseID, targets);
                var triggerTarget = targetTuple.Item1;
                var publishTargets = targetTuple.Item2;
                // Passes DelayTime, not Delay, so a delay already awaited is not applied twice.
                Publish(battleField, key, RuntimeTree.SubUnit, triggerTarget, publishTargets, RuntimeTree.SkillConfig, DelayTime, LastTime);
            }
            else if (!string.IsNullOrEmpty(key))
            {
                // With more than four arguments nothing is published.
                int argCount = Args.Count;
                if (argCount == 0)
                {
                    battleField.MsgManager.Publish(key);
                }
                else if (argCount == 1)
                {
                    battleField.MsgManager.Publish<float>(key, Args.List[0]);
                }
                else if (argCount == 2)
                {
                    battleField.MsgManager.Publish<float, float>(key, Args.List[0], Args.List[1]);
                }
                else if (argCount == 3)
                {
                    battleField.MsgManager.Publish<float, float, float>(key, Args.List[0], Args.List[1], Args.List[2]);
                }
                else if (argCount == 4)
                {
                    battleField.MsgManager.Publish<float, float, float, float>(key, Args.List[0], Args.List[1], Args.List[2], Args.List[3]);
                }
            }
            await ETTask.CompletedTask;
            return true;
        }

        /// <summary>
        /// 获取需要发送消息的目标
        /// </summary>
        private (SubUnit, LongArray) GetTargets(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            ETRuntimeTree owner = RuntimeTree;
            SubUnit triggerTarget = null;
            LongArray publishTargets = null;
            // Only "Targets" and "Heros" can produce a target list. Every other case yields at
            // most one trigger unit, and "Targets" yields one of the two.
            switch (TriggerTargetType)
            {
                //自己
                case "Self":
                    triggerTarget = owner.SubUnit;
                    break;
                //城堡
                case "Castle":
                    triggerTarget = owner.SubUnit.Castle;
                    break;
                //targets
                case "Targets":
                    // A single impact target already stored in the tree's data wins over the
                    // targets array, which is then ignored.
                    if (owner.DData.QueryBoolean(ImpactDataKey.ImpactTarget))
                    {
                        long triggerTargetId = owner.DData.QueryLong(ImpactDataKey.Target);
                        triggerTarget = battleField.GetUnit(triggerTargetId);
                    }
                    else if (targets != null && targets.Length > 0)
                    {
                        // A copy of the ids, since the publishing disposes the array it is given.
                        publishTargets = targets.Copy();
                    }
                    break;
                case "Heros":
                    publishTargets = RuntimeTree.SubUnit.TeamData.GetBattleHeroes(false);
                    break;
                default:
                    // The default trigger unit is the one whose id the release data holds under
                    // CheckTriggerId. It is read only while the skill release is still available.
                    if (!battleField.UnAvailableSkill(releaseID))
                    {
                        DData releaseData = battleField.SkillRelease.Get(releaseID);
                        long triggerId = releaseData.QueryLong(ImpactDataKey.CheckTriggerId);
                        triggerTarget = battleField.GetUnit(triggerId);
                    }
                    break;
            }
            return (triggerTarget, publishTargets);
        }

        //额外处理的技能事件
        public static bool IsCustomPublish(string type)
        {
            // These three ids go through GetTargets and the static Publish, not through the plain
            // float publish.
            switch (type)
            {
                case MsgIds.ReleaseCollectionSkill:
                case MsgIds.ReleaseThroneSkill:
                case MsgIds.ReleaseDroneSkill:
                    return true;
                default:
                    return false;
            }
        }

        public static void Publish(BaseBattleField battleField, string type, SubUnit fromUnit,
            SubUnit triggerTarget, LongArray targets = null, UnitSkillConfig skillConfig = null,
            float delayTime = 0, float lastTime = 0, long damageType = 0, bool activeTip = true)
        {
            //如果战斗已经结束，则直接返回
            if (battleField == null || battleField.IsOver) return;
            // A type not listed here publishes nothing.
            switch (type)
            {
                //技能释放陷阱
                case MsgIds.ReleaseCollectionSkill:
                    TriggerCollection(battleField, fromUnit, triggerTarget, targets, skillConfig, delayTime, activeTip);
                    break;
                //技能释放王座环绕
                case MsgIds.ReleaseThroneSkill:
                    TriggerThrone(battleField, fromUnit, triggerTarget, delayTime, damageType, activeTip);
                    break;
                //技能释放无人机
                case MsgIds.ReleaseDroneSkill:
                    TriggerDrone(battleField, fromUnit, triggerTarget, targets, skillConfig, delayTime, lastTime, activeTip);
                    break;
            }
        }

        public static void TriggerCollection(BaseBattleField battleField, SubUnit fromUnit, SubUnit triggerTarget,
                    LongArray targets, UnitSkillConfig skillConfig, float delayTime, bool activeTip = true)
        {
            // Nothing is shown when display is off or in explore battles; targets is disposed all
            // the same.
            if (battleField.DisableDisplay || battleField.BattleType == ETHotfix.BattleType.Explore)
            {
                targets?.Dispose();
                return;
            }
            if (activeTip)//忽略掉组合技的二次触发提示
            {
                battleField.MsgManager.Publish<SubUnit, UnitSkillConfig, float>(MsgIds.ReleaseCollectionSkill, fromUnit, skillConfig, delayTime);
            }
            // A trigger unit wins over the list. When both are null only the tip above is sent;
            // otherwise one unit message goes out per target id.
            if (triggerTarget != null)
            {
                battleField.MsgManager.Publish<long, UnitSkillConfig, float>(MsgIds.ReleaseCollectionSkillUnit, triggerTarget.Id, skillConfig, delayTime);
            }
            else if (targets != null)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    battleField.MsgManager.Publish<long, UnitSkillConfig, float>(MsgIds.ReleaseCollectionSkillUnit, targets[i], skillConfig, delayTime);
                }
            }
            // The list is disposed even when a trigger unit was used, so the caller gives up the
            // array it passes in.
            targets?.Dispose();
        }

        public static void TriggerThrone(BaseBattleField battleField, SubUnit fromUnit, SubUnit triggerTarget,
            float delayTime, long damageType, bool activeTip)
        {
        }

        public static void TriggerDrone(BaseBattleField battleField, SubUnit fromUnit, SubUnit triggerTarget,
            LongArray targets, UnitSkillConfig skillConfig, float delayTime, float lastTime, bool activeTip = true)
        {
            // The drone takes no targets: the array it is given is disposed at once.
            targets?.Dispose();
            if (battleField.DisableDisplay || battleField.BattleType == ETHotfix.BattleType.Explore) return;
            // Only exactly 0 is rejected. A negative value, which the field label treats as
            // permanent, goes through to the message.
            if (lastTime == 0)
            {
                Log.Error($"尝试触发没有配置持续时间的无人机技能: {skillConfig?.Id}");
                return;
            }
            if (activeTip)
            {
                battleField.MsgManager.Publish<SubUnit, UnitSkillConfig, float, float>(MsgIds.ReleaseDroneSkill, fromUnit, skillConfig, delayTime, lastTime);
            }
        }
    }
}

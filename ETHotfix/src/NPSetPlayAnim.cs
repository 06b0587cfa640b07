/*
 * Presentation-side behaviour-tree impact nodes: one plays a Spine animation on a unit and can
 * wait for it to finish, one only reports the assets of a progress bar, and the others cover
 * sound, logging, shake, model hiding and slow motion. Per-target work happens in Execute, which
 * skips null or dead targets. Array nodes override DoArray; sound, shake and model hiding start
 * D_ExecuteArray through DoSub as an unawaited coroutine, and only when the battle field is not
 * the logic instance. Every Execute and DoArray shown here returns true.
 */
using System;
using System.Collections.Generic;
using NPBehave;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 播放动画
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/播放动画")]
    public class NPPlayAnim : NPImpactData
    {
        [CustomLabel("动画名称")]
        [Popup(new[] { "Idle", "Move", "Attack", "Skill", "Die", "Idle2", "Move2", "Attack2", "Attack3", "Skill1", "Skill2", "Skill3", "SkillAtk1", "SkillAtk2", "Appear", "Jump" },
            new[] { "待机", "移动", "攻击", "技能", "死亡", "待机2", "移动2", "攻击2", "攻击3", "技能1", "技能2", "技能3", "技能攻击1", "技能攻击2", "出现", "跳跃" })]
        public string AnimName = "Idle";

        [CustomLabel("自定义动画")]
        public string CustomAnim;
        [CustomLabel("动画时长")]
        public float AnimTime;
        [CustomLabel("是否循环")]
        public bool IsLoop;
        [CustomLabel("是否回到待机")]
        public bool IsAuto;

        [CustomLabel("不等待结束")]
        public bool NoWait;
        [CustomLabel("不播放动画")]
        public bool NoPlay;

        [CustomLabel("是否释放者")]
        public bool IsSelf;

        protected override void OnInit()
        {
            // Copies the editor toggle into the inherited IsSelfTarget flag during initialisation.
            IsSelfTarget = IsSelf;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // A missing target ends the node with success and plays nothing.
            if (target == null)
            {
                return true;
            }

            // A dead target is skipped the same way, so no animation or wait happens on it.
            if (target.IsDie)
            {
                return true;
            }

            ETRuntimeTree runtimeTree = RuntimeTree;

            // A non-empty CustomAnim overrides the popup choice. For example, CustomAnim "" with
            // AnimName "Attack" plays "Attack".
            string anim = CustomAnim;
            if (string.IsNullOrEmpty(anim))
            {
                anim = AnimName;
            }

            // A positive AnimTime is used as given. If it is zero or negative and waiting is on,
            // the clip length is added to it: AnimTime 0 with a 1.2 clip waits 1.2, and AnimTime
            // -0.2 waits 1.0.
            float animTime = AnimTime;
            if (!NoWait && animTime <= 0)
            {
                animTime += target.GetAnimTime(anim);
            }

            if (!NoPlay)
            {
                System.Action callback = null;
                // The callback is only built when IsAuto is set. It is handed to Play and returns
                // the unit to Idle, unless the unit has died by the time the callback runs.
                if (IsAuto)
                {
                    callback = () =>
                    {
                        if (!target.IsDie)
                        {
                            target.SetUnitState(UnitState.Idle, null);
                        }
                    };
                }

                // If SpineBone is null nothing is played, but the wait below still happens.
                target.SpineBone?.Play(anim, 1.0f, callback, IsLoop);
            }

            // Waits on the frame timer of the runtime tree's battle field, with seconds converted
            // by MilliSec. NoWait, or a time that is still non-positive, returns at once.
            if (!NoWait && animTime > 0)
            {
                await runtimeTree.BattleField.FrameTimer.WaitAsync(animTime.MilliSec());
            }

            return true;
        }
    }

    /// <summary>
    /// 播放进度条
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/播放进度")]
    public class NPPlayProcess : NPImpactData
    {
        [CustomLabel("预制体")]
        public string Prefab;

        [CustomLabel("增加值")]
        public float AddValue;
        [CustomLabel("最大值")]
        public float MaxValue;
        [CustomLabel("实际最大值")]
        public float RealMaxValue;
        [CustomLabel("延迟销毁")]
        public float DelayTime;
        [CustomLabel("结束特效")]
        public string EndEffect;

        [SerializeReference]
        [SharedValueReference("特效偏移")]
        public SharedFix3 Offset = new SharedFix3();

        [CustomLabel("是否释放者")]
        public bool IsSelf;

        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // Does nothing but succeed; the configured fields here only feed GetAllModels.
            return true;
        }

        public override List<string> GetAllModels()
        {
            // Prefab and EndEffect are added without checks, so the list can contain null or empty
            // names.
            List<string> assets = new List<string>();
            assets.Add(Prefab);
            assets.Add(EndEffect);
            return assets;
        }
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/播放音效")]
    public class NPPlaySound : NPImpactData
    {
        [CustomLabel("音效ID")]
        public int AudioID;
        [CustomLabel("延迟")]
        public float Delay;

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            // Client-side only: the per-target work is started but not awaited, so the node
            // finishes in the same step.
            if (!battleField.IsLogic)
            {
                DoSub(battleField, D_ExecuteArray(battleField, releaseID, targets), ReleaseId).Coroutine();
            }
            await ETTask.CompletedTask;
            return true;
        }
    }
    
    /// <summary>
    /// 打印日志
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/打印日志")]
    public class NPPrintLog : NPImpactData
    {
        [CustomLabel("内容")]
        public string Content;
        [CustomLabel("包含目标名")]
        public bool ContainTargets;

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            // An empty Content returns early; a non-empty one also only returns true here.
            if (string.IsNullOrEmpty(Content))
            {
                return true;
            }

            await ETTask.CompletedTask;
            return true;
        }
    }

    /// <summary>
    /// 震动
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/震动")]
    public class NPShake : NPImpactData
    {
        [CustomLabel("时长")]
        public float Time;

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            if (!battleField.IsLogic)
            {
                // Same client-only, unawaited dispatch as the sound node.
                DoSub(battleField, D_ExecuteArray(battleField, releaseID, targets), ReleaseId).Coroutine();
            }
            await ETTask.CompletedTask;
            return true;
        }
    }

    /// <summary>
    /// 隐藏对象模型
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/隐藏对象模型")]
    public class NPShowUnitModel : NPImpactData
    {
        [CustomLabel("延迟")]
        public float Delay;

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            if (!battleField.IsLogic)
            {
                // Same client-only, unawaited dispatch as the sound node.
                DoSub(battleField, D_ExecuteArray(battleField, releaseID, targets), ReleaseId).Coroutine();
            }
            await ETTask.CompletedTask;
            return true;
        }
    }

    /// <summary>
    /// 战斗速度变慢
    /// </summary>
    [Serializable]
    [NodeMenuLabel("0_表现/战斗速度变慢")]
    public class NPSlowTimeScale : NPImpactData
    {
        [CustomLabel("变慢时长")]
        public float Time = 0.3f;

        [CustomLabel("是否变慢")]
        public bool IsSlow;

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            // Unlike the other nodes, this runs on every battle field, including the logic one. It
            // then awaits Time on the frame timer, so the default 0.3 holds the node for 300 ms.
            battleField.SlowTimeScale(IsSlow);
            await battleField.FrameTimer.WaitAsync(Time.MilliSec());

            await ETTask.CompletedTask;
            return true;
        }
    }
}

/*
 * Defines a behaviour-tree impact node that picks which unit an effect is aimed at and runs gating
 * checks before an optional wait. DoArray maps the Target popup value to a unit (self, either
 * castle, no unit for skill position, or each cached target) and hands it to DoTarget; any other
 * value goes to the base class. Execute returns false when the node is unavailable, returns true
 * early to skip a missing or dead target, a later wave or a failed condition, and otherwise waits
 * Time when IsWait is set. GetAllModels lists the effect asset names the node can use.
 */
namespace ETHotfix
{
    using System;
    using System.Collections.Generic;
    using ETModel;

    [Serializable]
    [NPBehave.NodeMenuLabel("播放特效")]
    public class NPPlayEffect : NPImpactData
    {
        /// <summary>
        /// The values offered here are the cases switched on in DoArray; 0 has no case and falls
        /// through to base.DoArray, and 7 also sets IsSelfTarget in OnInit.
        /// </summary>
        [NPBehave.Popup(new int[]
        {
            0,
            7,
            1,
            2,
            31,
            23
        }, new string[]
        {
            "当前目标",
            "自己",
            "堡垒",
            "敌方堡垒",
            "技能位置",
            "缓存目标"
        })]
        [NPBehave.CustomLabel("释放目标")]
        public int Target;
        [NPBehave.CustomLabel("特效名称")]
        public string Name;
        /// <summary>
        /// Initialized here so a newly created node always has a SharedFix3 instance.
        /// </summary>
        [NPBehave.SerializeReference]
        [NPBehave.SharedValueReference("特效偏移")]
        public SharedFix3 EffectOffset = new SharedFix3();
        [NPBehave.CustomLabel("特效时间")]
        public float Time;
        [NPBehave.CustomLabel("是否等待时间结束")]
        public bool IsWait;
        [NPBehave.CustomLabel("特效绑定路径")]
        public string EffectPath;
        [NPBehave.CustomLabel("必须存在目标")]
        public bool IsNeedTarget;
        [NPBehave.Popup(nameof(GetEffectPlaces), true)]
        [NPBehave.CustomLabel("特效绑定位置")]
        public int EffectPlace;
        [NPBehave.CustomLabel("结束特效名称")]
        public string EndEffectName;
        [NPBehave.CustomLabel("是否需要目标存活")]
        public bool TargetLive;
        [NPBehave.CustomLabel("是否只在第一波播放")]
        public bool IsOnlyFirst;
        [NPBehave.CustomLabel("不挂载到单位")]
        public bool NoUnderUnit;
        [NPBehave.CustomLabel("记录特效")]
        public bool RecordEffect;
        [NPBehave.CustomLabel("固定方向")]
        public bool IsFixDir;
        /// <summary>
        /// When above zero, GetAllModels lists numbered names Name1 to NameN instead of the plain
        /// Name.
        /// </summary>
        [NPBehave.CustomLabel("随机数量")]
        public int EffectCount;
        [NPBehave.CustomLabel("随机旋转")]
        public float RandomRotate;
        /// <summary>
        /// Each entry is used as a prefix on the effect names in GetAllModels.
        /// </summary>
        [NPBehave.SerializeFieldList(EmptyLabel = "无", CustomLabel = "皮肤支持")]
        public StringList Skins = new StringList();
        [NPBehave.Popup(new int[]
        {
            0,
            1
        }, new string[]
        {
            "无",
            "存在技能伤害"
        })]
        [NPBehave.CustomLabel("释放条件")]
        public int Condition;
        public NPBehave.PopupValues<int> GetEffectPlaces => BehaviourHelper.EffectPlaces;

        protected override void OnInit()
        {
            // Computed once at init, so changing Target later does not update IsSelfTarget.
            IsSelfTarget = this.Target == 7;
        }

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            // With this one fixed effect name and no positive Time, the node succeeds without
            // resolving or visiting any target.
            if (this.IsDisableEffect() && this.Time <= 0f)
            {
                return true;
            }
            switch (this.Target)
            {
                case 7:
                    return await this.DoTarget(battleField, releaseID, this.RuntimeTree.SubUnit);
                case 1:
                    return await this.DoTarget(battleField, releaseID, this.RuntimeTree.SubUnit.GetCastle(false));
                case 2:
                    return await this.DoTarget(battleField, releaseID, this.RuntimeTree.SubUnit.GetCastle(true));
                case 31:
                    // Skill position has no unit; Execute accepts a null target only when Target
                    // is 31.
                    return await this.DoTarget(battleField, releaseID, null);
                case 23:
                    // Cached ids come from the tree's DData under "CacheTargets" and are resolved
                    // one by one; the first failed DoTarget stops the loop and returns false,
                    // while a missing or empty list returns true.
                    LongArray cacheArray = this.RuntimeTree.DData.Query<LongArray>("CacheTargets");
                    if (cacheArray != null && cacheArray.Count > 0)
                    {
                        for (int i = 0, len = cacheArray.Length; i < len; i++)
                        {
                            bool success = await this.DoTarget(battleField, releaseID, battleField.GetUnit(cacheArray[i], false));
                            if (!success)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                default:
                    return await base.DoArray(battleField, releaseID, targets);
            }
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // False reports failure, whereas the early returns below yield true so the node counts
            // as done without doing anything.
            if (this.UnAvailable)
            {
                return false;
            }
            if (this.Target != 31 && target == null)
            {
                return true;
            }
            if (this.TargetLive && target != null && target.IsDie)
            {
                return true;
            }
            if (this.CheckNoFirst(battleField, releaseID))
            {
                return true;
            }
            if (!BehaviourHelper.CheckNodeCond(this.RuntimeTree, this.Condition))
            {
                return true;
            }
            float waitTime = this.Time;
            // The wait runs on the battlefield frame timer in milliseconds; availability is
            // checked again afterwards because it can change while waiting.
            if (waitTime > 0f && this.IsWait)
            {
                await battleField.FrameTimer.WaitAsync(FixHelper.MilliSec(waitTime), null);
                if (this.UnAvailable)
                {
                    return false;
                }
            }
            await ETTask.CompletedTask;
            return true;
        }

        /// <summary>
        /// Returns true when the run should be skipped because it is not the first wave, attack or
        /// invocation; always false unless IsOnlyFirst is set.
        /// </summary>
        private bool CheckNoFirst(BaseBattleField battleField, long releaseID)
        {
            if (!this.IsOnlyFirst)
            {
                return false;
            }
            if (this.UnAvailable)
            {
                return false;
            }
            DData releaseData = battleField.SkillRelease.Get(releaseID);
            int wave = releaseData.QueryInt("Wave", 0);
            int atkIndex = releaseData.QueryInt("AtkIndex", 0);
            int invokeIndex = releaseData.QueryInt("InvokeIndex", 0);
            // Missing keys read as 0, so absent counters count as first; for example Wave 2 with
            // the others at 1 makes this return true.
            if (wave > 1 || atkIndex > 1 || invokeIndex > 1)
            {
                return true;
            }
            // The tree's own invoke counter is checked as well, after the release counters.
            invokeIndex = this.RuntimeTree.DData.QueryInt("InvokeIndex", 0);
            if (invokeIndex > 1)
            {
                return true;
            }
            return false;
        }

        private bool IsDisableEffect()
        {
            return this.Name == "至高圣光";
        }

        public override List<string> GetAllModels()
        {
            // Example: Name "Fx", EffectCount 2 and Skins ["A"] yield "Fx1", "AFx1", "Fx2",
            // "AFx2", then EndEffectName.
            List<string> models = new List<string>();
            if (!string.IsNullOrEmpty(this.Name))
            {
                if (this.EffectCount > 0)
                {
                    for (int i = 1; i <= this.EffectCount; i++)
                    {
                        models.Add($"{this.Name}{i}");
                        if (this.Skins != null && this.Skins.Count > 0)
                        {
                            for (int j = 0; j < this.Skins.Count; j++)
                            {
                                models.Add($"{this.Skins[j]}{this.Name}{i}");
                            }
                        }
                    }
                }
                else
                {
                    models.Add(this.Name);
                    if (this.Skins != null && this.Skins.Count > 0)
                    {
                        for (int i = 0; i < this.Skins.Count; i++)
                        {
                            models.Add($"{this.Skins[i]}{this.Name}");
                        }
                    }
                }
            }
            // Added whether or not Name is set and whatever its value, so the list always holds at
            // least this entry.
            models.Add(this.EndEffectName);
            return models;
        }

        public override List<string> GetSkins()
        {
            // Returns the list held by Skins itself, so callers that change it change this node's
            // skins.
            return this.Skins.List;
        }
    }
}

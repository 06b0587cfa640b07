/*
 * Owns a unit's skills and the behaviour trees they run. Update, run each frame, cools every skill
 * down and drives passive and normal casts, while damage and death code calls OnTriggerSkill. Each
 * cast takes a new id from the battlefield, records its release data in SkillRelease, builds and
 * starts the tree, and cleans up on the tree's Finished event. A release that is no longer in
 * SkillRelease cannot act as a parent.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A unit's skills. A Normal skill is cast on its cooldown at the unit's enemy, a Passive one
    /// once at the start, a Trigger one when its RefTriggerType happens. A cast makes a release
    /// and runs the skill's behaviour tree; a release that another started is its child (the
    /// starter's tree counts it in ChildWaitCount until it ends).
    /// </summary>
    public class SkillComponent
    {
        private readonly SubUnit unit;
        /// <summary>
        /// Skills in the order they were added; there is at most one per config Id, because
        /// AddSkillData reuses an existing entry.
        /// </summary>
        private readonly List<SkillData> skills = new List<SkillData>();
        /// <summary>
        /// Trees started by Cast that have not yet finished; CancelAll stops them.
        /// </summary>
        private readonly List<ETRuntimeTree> running = new List<ETRuntimeTree>();

        public SkillComponent(SubUnit unit)
        {
            this.unit = unit;
        }

        public IReadOnlyList<SkillData> Skills => this.skills;

        public SkillData GetSkillData(int mainId)
        {
            // Returns the first skill whose config has that MainID, or null if there is none.
            return this.skills.Find(s => s.Config.MainID == mainId);
        }

        public SkillData AddSkillData(int skillId)
        {
            UnitSkillConfig config = UnitSkillConfigCategory.Instance.GetSkill(skillId);
            if (config == null)
            {
                // An unknown skill id logs an error and returns null rather than throwing.
                Log.Error($"[{this.unit.GetName()}] skill {skillId} has no config");
                return null;
            }
            return this.AddSkillData(config);
        }

        public SkillData AddSkillData(UnitSkillConfig config)
        {
            // Adding a config that is already held returns the existing SkillData unchanged.
            SkillData skill = this.skills.Find(s => s.Config.Id == config.Id);
            if (skill == null)
            {
                skill = new SkillData(this.unit, config);
                this.skills.Add(skill);
            }
            return skill;
        }

        public SkillData AddBehave(string behaveId)
        {
            UnitSkillConfig config = BehaviourComponent.Instance.ExportSkillConfig(behaveId);
            return config == null ? null : this.AddSkillData(config);
        }

        public bool ExistTriggerSkill(RefTriggerType type, long releaseID)
        {
            return this.skills.Exists(s => s.Config.Kind == SkillKind.Trigger && s.Config.TriggerType == type);
        }

        /// <summary>
        /// Casts the unit's skills of the trigger type at the target, as children of the release.
        /// </summary>
        public void OnTriggerSkill(RefTriggerType type, long releaseID, SubUnit target)
        {
            // This loops over a snapshot, so changes to the list during a cast do not break the
            // loop.
            foreach (SkillData skill in this.skills.ToArray())
            {
                // The unit's death is checked for each skill, so once the unit dies no further
                // skill in this loop is cast.
                if (skill.Config.Kind == SkillKind.Trigger && skill.Config.TriggerType == type && skill.IsReady && !this.unit.IsDie)
                {
                    LongArray targets = LongArray.Create(1);
                    // With no target given, the skill aims at the unit itself.
                    targets.Add(target?.Id ?? this.unit.Id);
                    this.Cast(skill, targets, releaseID, target);
                }
            }
        }

        public void Update()
        {
            Fix64 frame = FrameTimer.FrameSeconds;
            foreach (SkillData skill in this.skills.ToArray())
            {
                // Cooldown falls every frame for every kind of skill, whether or not the skill
                // will be cast.
                skill.CoolDown -= frame;
                if (skill.Config.Kind == SkillKind.Passive)
                {
                    // InvokeTimes is 0 only before the first cast, since Cast increments it, so a
                    // passive skill runs exactly once.
                    if (skill.InvokeTimes == 0)
                    {
                        this.Cast(skill, null, 0, null);
                    }
                    continue;
                }
                // Trigger skills are never cast from here. A dead unit, or one under CustomAI,
                // casts no normal skills.
                if (skill.Config.Kind != SkillKind.Normal || !skill.IsReady || this.unit.CustomAI || this.unit.IsDie)
                {
                    continue;
                }
                // When no enemy is found the skill stays ready and is tried again on the next
                // frame.
                SubUnit enemy = this.unit.BattleField.FightComponent.GetOrFindEnemy(this.unit);
                if (enemy != null)
                {
                    LongArray targets = LongArray.Create(1);
                    targets.Add(enemy.Id);
                    this.Cast(skill, targets, 0, null);
                }
            }
        }

        public void Cast(SkillData skill, LongArray targets, long parentReleaseID, SubUnit trigger)
        {
            BaseBattleField battleField = this.unit.BattleField;
            // The parent tree comes from the release data of parentReleaseID. A release that has
            // already ended is no longer in SkillRelease, so its child starts without a parent.
            ETRuntimeTree parent = battleField.SkillRelease.Get(parentReleaseID)?.Query<ETRuntimeTree>("Tree");
            long rid = battleField.IDGenerater.Get();
            DData data = skill.TakeReleaseData();
            data.Set(SkillHelper.SkillData, skill);
            data.SetInt("Wave", 1);
            // InvokeIndex counts casts of this skill, so the first cast gets 1.
            data.SetInt("InvokeIndex", ++skill.InvokeTimes);
            data.SetFix64(SkillHelper.SkillDamage, skill.Config.Damage);
            data.SetLong(ImpactDataKey.CheckTriggerId, trigger?.Id ?? 0);
            data.SetLong(ImpactDataKey.CheckTargetId, parent?.SubUnit.Id ?? 0);
            battleField.SkillRelease.Add(rid, data);
            skill.ReleaseId = rid;
            // The cooldown restarts when the skill is cast, not when its tree ends.
            skill.CoolDown = skill.Config.CD;

            var tree = new ETRuntimeTree { SubUnit = this.unit, SkillConfig = skill.Config, BattleField = battleField, ReleaseId = rid, Targets = targets };
            tree.SetPosition(this.unit.Position);
            data.Set("Tree", tree);
            if (parent != null)
            {
                // The child shares its parent's DData as MainData. The parent's count rises here
                // and falls in Finished, so it equals the number of that parent's children still
                // running.
                tree.MainData = parent.DData;
                parent.DData.AddInt(ImpactDataKey.ChildWaitCount);
            }
            this.running.Add(tree);
            // Whatever the success value, this handler ends the release: it drops the release from
            // SkillRelease and the tree from the running list.
            tree.Finished += success =>
            {
                battleField.SkillRelease.Remove(rid);
                this.running.Remove(tree);
                parent?.DData.AddInt(ImpactDataKey.ChildWaitCount, -1);
            };
            battleField.BattleInfo.AddLog($"[{this.unit.GetName()}]释放技能{skill.SkillID}", this.unit.IsEnemy);
            // The tree is built from the skill's Behave and started only after Finished is hooked,
            // so even a tree that ends at once still cleans up.
            tree.Build(BehaviourComponent.Instance.CreateTree(skill.Config.Behave));
            tree.Start();
        }

        /// <summary>
        /// Stops every running tree of the unit; their releases end.
        /// </summary>
        public void CancelAll()
        {
            // This loops over a snapshot, because stopping a tree may remove it from the running
            // list through Finished.
            foreach (ETRuntimeTree tree in this.running.ToArray())
            {
                tree.Stop();
            }
        }
    }
}

/*
 * Skill behaviour-tree nodes that choose or narrow the unit ids a skill acts on. Each node looks
 * up candidate units from battle data, the release record, the caster's tree data or the current
 * targets, and drops any missing unit or dead one unless ContainDie is set. Results go to the base
 * class through SetSkillTargets or SetTargets, either added to the existing group or replacing it,
 * and a null set clears the group. NPSelectedArea is the exception: it edits the incoming array in
 * place. LongArray instances built here are disposed when they come back empty instead of being
 * handed on.
 */
using System;
using System.Collections.Generic;
using NPBehave;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 绑定目标
    /// </summary>
    [Serializable]
    [NodeMenuLabel("2_筛选目标/选择绑定目标")]
    public class NPBindTarget : NPImpactData
    {
        /// <summary>
        /// 0 reads the plain "BindId" key; a positive value reads "SkillBindId" plus that id; a
        /// negative value uses the running skill's own config id in that key.
        /// </summary>
        [CustomLabel("指定技能ID")]
        public int SkillId;
        [CustomLabel("是否添加")]
        public bool IsAdd;
        [CustomLabel("包含死亡")]
        public bool ContainDie;

        public override bool IsArray => true;

        /// <summary>
        /// Resolves one bound unit id from the caster's battle data and ignores the incoming
        /// targets. For example, SkillId -1 with a skill config id of 2001 reads "SkillBindId2001".
        /// </summary>
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            LongArray units = null;
            int skillId = 0;
            if (this.SkillId != 0)
            {
                skillId = this.SkillId > 0 ? this.SkillId : RuntimeTree.SkillConfig.Id;
            }

            long unitId = 0;
            // Without battle data, unitId stays 0 and is still passed to GetUnit.
            if (RuntimeTree.SubUnit?.BattleData != null)
            {
                if (skillId > 0)
                {
                    unitId = RuntimeTree.SubUnit.BattleData.QueryLong("SkillBindId" + skillId);
                }
                else
                {
                    unitId = RuntimeTree.SubUnit.BattleData.QueryLong("BindId");
                }
            }

            SubUnit bindUnit = battleField.GetUnit(unitId);
            if (bindUnit != null)
            {
                if (ContainDie || !bindUnit.IsDie)
                {
                    units = LongArray.Create(1);
                    units.Add(unitId);
                }
            }

            // On a miss, an adding node leaves the target group unchanged, while a replacing node
            // clears it with a null set.
            if (units != null && units.Count > 0)
            {
                SetSkillTargets(units, this.IsAdd);
            }
            else
            {
                units?.Dispose();
                if (!this.IsAdd)
                {
                    SetSkillTargets(null);
                }
            }

            // Returns true whether or not a unit was found, so a miss does not fail the node.
            return true;
        }
    }

    /// <summary>
    /// 获取触发来源
    /// </summary>
    [Serializable]
    [NodeMenuLabel("2_筛选目标/触发来源")]
    public class NPCheckTriggerTarget : NPImpactData
    {
        [CustomLabel("是否触发来源")]
        public bool IsTarget;
        [CustomLabel("是否添加")]
        public bool IsAdd;
        [CustomLabel("包含死亡")]
        public bool ContainDie;

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            LongArray units = null;
            // The unit id is read from the release record of this releaseID, from the target key
            // or the trigger key depending on IsTarget, and defaults to 0.
            DData ddata = battleField.SkillRelease.Get(releaseID);
            long unitId = ddata.QueryLong(this.IsTarget ? "CheckTargetId" : "CheckTriggerId", 0);
            SubUnit sourceUnit = battleField.GetUnit(unitId);
            if (sourceUnit != null)
            {
                if (ContainDie || !sourceUnit.IsDie)
                {
                    units = LongArray.Create(1);
                    units.Add(unitId);
                }
            }

            if (units != null && units.Count > 0)
            {
                SetSkillTargets(units, this.IsAdd);
            }
            else
            {
                units?.Dispose();
                if (!this.IsAdd)
                {
                    SetSkillTargets(null);
                }
            }

            return true;
        }
    }

    /// <summary>
    /// 关联单位
    /// </summary>
    [Serializable]
    [NodeMenuLabel("2_筛选目标/关联单位")]
    public class NPRelativeUnit : NPImpactData
    {
        /// <summary>
        /// Display names pair with these values by position. Any value without its own branch in
        /// GetRelativeUnits is passed to TeamData.GetBattleRelativeUnit, and so is "Floor" when the
        /// target is not a charger.
        /// </summary>
        [Popup(new[] { "Around", "Cross", "Neighbor", "ColNeighbor", "Floor", "Column", "Opposite",
            "FrontAll", "RearAll", "Front", "Rear", "FrontNear", "RearNear", "KillFrom", "AtkTarget", "SummonerOrSelf", "FloorUnit", "OppoSlot" },
            new[] { "同层同列相邻", "同层同列所有", "左右相邻", "上下相邻", "同层", "同列", "相对位置", "同层前方单位", "同层后方单位", "同层最前", "同层最后", "相邻前方", "相邻后方", "击杀自己的敌人", "当前攻击目标", "召唤者或自身", "同层单位", "相对槽位" })]
        [CustomLabel("类型")]
        public string Type = "Around";

        /// <summary>
        /// Read only by Execute, where true makes the result replace the group rather than add to
        /// it.
        /// </summary>
        [CustomLabel("是否替换")]
        public bool IsReplace;
        [CustomLabel("是否敌方")]
        public bool IsEnemy;
        [CustomLabel("包含死亡")]
        public bool ContainDie;
        [CustomLabel("缓存目标")]
        public bool CacheTargets;
        /// <summary>
        /// When false, DoArray hands the whole array to the base class; when true, the existing
        /// group is cleared and rebuilt from the relatives of every current target.
        /// </summary>
        [CustomLabel("是否清除原目标组")]
        public bool ClearOriginalTargets;

        [CustomLabel("是否释放者")]
        public bool IsSelf;

        protected override bool IsChangeTargets => true;

        protected override void OnInit()
        {
            // Passes the node's IsSelf setting to the base class before the node runs.
            IsSelfTarget = IsSelf;
        }

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            if (!ClearOriginalTargets)
            {
                return await base.DoArray(battleField, releaseID, targets);
            }

            // An empty input still clears the group, so no earlier targets survive.
            if (targets == null || targets.Length <= 0)
            {
                SetTargets(this.CacheTargets, null);
                return true;
            }

            // The copy is taken before SetTargets clears the group, and the loop reads only that
            // copy.
            LongArray targetsCopy = targets.Copy();
            SetTargets(this.CacheTargets, null);
            LongArray units = null;
            for (int i = 0, len = targetsCopy.Length; i < len; i++)
            {
                if (targetsCopy.Array == null)
                {
                    break;
                }

                SubUnit unit = battleField.GetUnit(targetsCopy[i]);
                // Relatives of every target are merged into one array without duplicates, so a
                // unit shared by two targets appears once.
                MergeTargets(ref units, GetRelativeUnits(battleField, unit));
            }

            targetsCopy.Dispose();
            if (units != null && units.Count > 0)
            {
                // If the merged array is empty it is disposed, and the group stays cleared.
                SetTargets(this.CacheTargets, units);
            }
            else
            {
                units?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Runs for a single target. A null target counts as success with no change, while an
        /// unavailable node reports false.
        /// </summary>
        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null)
            {
                return true;
            }

            if (UnAvailable)
            {
                return false;
            }

            LongArray units = GetRelativeUnits(battleField, target);
            bool isAdd = !this.IsReplace;
            if (units != null && units.Count > 0)
            {
                SetTargets(this.CacheTargets, units, isAdd);
            }
            else
            {
                units?.Dispose();
                // When replacing with nothing found, the group is cleared so old targets don't
                // remain.
                if (!isAdd)
                {
                    SetTargets(this.CacheTargets, null);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null or an array that may be empty; callers dispose an empty result themselves.
        /// </summary>
        private LongArray GetRelativeUnits(BaseBattleField battleField, SubUnit target)
        {
            if (target == null)
            {
                return null;
            }

            LongArray units = null;

            if (Type == "KillFrom")
            {
                // The killer's id comes from the target's "DieSourceId" battle data; 0 means no
                // killer was recorded.
                long unitId = target.BattleData?.QueryLong("DieSourceId") ?? 0;
                if (unitId != 0)
                {
                    SubUnit killer = target.BattleField.GetUnit(unitId, true);
                    if (killer != null && (!killer.IsDie || ContainDie))
                    {
                        units = LongArray.Create(1);
                        units.Add(unitId);
                    }
                }
            }
            else if (Type == "SummonerOrSelf")
            {
                // The array is created before any checks, so a summon whose master is missing or
                // dead yields an empty array, not null.
                units = LongArray.Create(1);
                if (!target.IsSummon)
                {
                    units.Add(target.Id);
                }
                else
                {
                    SubUnit master = battleField.GetUnit(target.UnitData.MasterID, true);
                    if (master != null && (!master.IsDie || ContainDie))
                    {
                        units.Add(target.UnitData.MasterID);
                    }
                }
            }
            else if (Type == "AtkTarget")
            {
                // If no enemy is recorded, FindEnemy is asked to pick one and the lookup is
                // repeated once.
                SubUnit enemy = battleField.FightComponent.GetEnemyUnit(target.Id, true);
                if (enemy == null)
                {
                    battleField.FightComponent.FindEnemy(target);
                    enemy = battleField.FightComponent.GetEnemyUnit(target.Id);
                }

                if (enemy != null && (!enemy.IsDie || ContainDie))
                {
                    units = LongArray.Create(1);
                    units.Add(enemy.Id);
                }
            }
            else if (Type == "FloorUnit")
            {
                // The floor number is counted from FloorOne; a unit on floor 3 gives FloorOne + 2.
                units = battleField.BattleUnit.GetUnitBySkillSite(target.BattleCamp, SkillSite.FloorOne + (target.UnitData.Floor - 1), target, ContainDie);
            }
            else if (Type == "Floor" && target.IsCharger)
            {
                units = battleField.BattleUnit.GetUnitBySkillSite(target.BattleCamp, SkillSite.FloorOne, target, ContainDie);
            }
            else if (Type == "OppoSlot")
            {
                // A slot of 0 or less has no opposite, so null is returned.
                int slot = target.UnitData.Slot;
                if (slot <= 0)
                {
                    return null;
                }

                List<TeamData> teams = target.BattleField.GetCampTeamsByUnit(IsEnemy, target);
                for (int i = 0; i < teams.Count; i++)
                {
                    TeamData team = teams[i];
                    if (team != null)
                    {
                        SubUnit unit = team.GetUnitBySlot(slot)?.SubUnit;
                        if (unit != null)
                        {
                            if (!unit.IsDie || ContainDie)
                            {
                                // Created only on the first match, so no match returns null.
                                // Several teams can each add a unit in the same slot.
                                units ??= LongArray.Create(1);
                                units.Add(unit.Id);
                            }
                        }
                    }
                }
            }
            else
            {
                // Every remaining type applies only to guard units; other targets get null.
                if (!target.IsGuard)
                {
                    return null;
                }

                List<TeamData> teams = target.BattleField.GetCampTeamsByUnit(IsEnemy, target);
                for (int i = 0; i < teams.Count; i++)
                {
                    TeamData team = teams[i];
                    if (team != null)
                    {
                        MergeTargets(ref units, team.GetBattleRelativeUnit(target, Type, ContainDie));
                    }
                }
            }

            return units;
        }

        /// <summary>
        /// Moves temp into units and takes ownership of temp.
        /// </summary>
        private void MergeTargets(ref LongArray units, LongArray temp)
        {
            if (temp == null)
            {
                return;
            }

            if (units == null)
            {
                // The first non-null batch is adopted as is, so its own entries are not filtered
                // for zeros or repeats.
                units = temp;
                return;
            }

            for (int j = 0; j < temp.Length; j++)
            {
                long unitId = temp[j];
                // Later batches add only ids above 0 that aren't already present.
                if (unitId > 0 && !units.Contains(unitId))
                {
                    units.Add(unitId);
                }
            }

            // temp is disposed only when its ids were copied; when it was adopted it becomes units
            // itself.
            temp.Dispose();
        }
    }

    /// <summary>
    /// 选择指定范围
    /// </summary>
    [Serializable]
    [NodeMenuLabel("2_筛选目标/指定范围")]
    public class NPSelectedArea : NPImpactData
    {
        /// <summary>
        /// Stored as an int and cast to SkillScope in DoArray.
        /// </summary>
        [Popup("GetSkillScope", true)]
        [CustomLabel("范围类型")]
        public int Scope;
        [CustomLabel("范围")]
        public float Area;
        [CustomLabel("堡垒不视为整体")]
        public bool NoCheckCastle;
        /// <summary>
        /// 0 or less means the limit is the array's length.
        /// </summary>
        [CustomLabel("目标数量")]
        public int Count;
        [CustomLabel("包含死亡")]
        public bool ContainDie;

        public PopupValues<int> GetSkillScope => BehaviourHelper.GetSkillScope();

        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            // With no targets there is nothing to narrow, and the node still succeeds.
            if (targets == null || targets.Count <= 0)
            {
                return true;
            }

            ETRuntimeTree runtimeTree = RuntimeTree;
            SkillScope scope = (SkillScope) Scope;
            // Self and Target scopes keep only the first entry and zero the rest, with no death or
            // range checks.
            if (scope == SkillScope.Self || scope == SkillScope.Target)
            {
                for (int i = 1; i < targets.Length; i++)
                {
                    targets[i] = 0;
                }
            }
            else
            {
                // The area is centred on the tree's stored "Position" and oriented by the caster's
                // Forward.
                Fix3 pos = runtimeTree.DData.QueryFix3("Position");
                // For example, Count 2 with targets [a, b, c], all alive and in range, leaves [a,
                // b, 0], because count reaches 0 after b.
                int count = this.Count > 0 ? this.Count : targets.Length;
                for (int i = 0; i < targets.Length; i++)
                {
                    SubUnit unit = battleField.GetUnit(targets[i], true);
                    if (count <= 0 || unit == null || (unit.IsDie && !ContainDie))
                    {
                        targets[i] = 0;
                    }
                    else
                    {
                        // NoCheckCastle is inverted, so by default the range check is told to
                        // treat castles as a whole.
                        bool isIn = SingleComponent<SkillHelper>.Instance.CheckInUnitArea(scope, Area, pos, unit, runtimeTree.SubUnit.Forward, !NoCheckCastle);
                        if (!isIn)
                        {
                            targets[i] = 0;
                        }
                        else
                        {
                            count--;
                        }
                    }
                }
            }

            // Refresh runs after the array has been zeroed in place; the same array stays the
            // target list.
            targets.Refresh();
            return true;
        }
    }

    /// <summary>
    /// 选择缓存目标
    /// </summary>
    [Serializable]
    [NodeMenuLabel("2_筛选目标/选择缓存目标")]
    public class NPSelectedCache : NPImpactData
    {
        [CustomLabel("是否叠加")]
        public bool IsAdd;
        [CustomLabel("是否交换目标组(叠加不可用）")]
        public bool IsReplace;

        public override bool IsArray => true;

        /// <summary>
        /// Swaps the current targets with the list cached under "CacheTargets" in the tree's DData.
        /// </summary>
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            if (UnAvailable)
            {
                return false;
            }

            ETRuntimeTree runtimeTree = RuntimeTree;
            DData ddata = runtimeTree.DData;
            LongArray cacheTargets = ddata.Query<LongArray>("CacheTargets");
            // Swapping is disabled while IsAdd is set, matching the field's label.
            bool isReplace = IsReplace && !IsAdd;
            // When not swapping, the cache is cleared, so each cached list is handed out once.
            ddata.Set("CacheTargets", isReplace ? targets : null);
            // For example, with cache [x], targets [y] and IsReplace, the cache becomes [y] and
            // the skill targets become [x].
            SetSkillTargets(cacheTargets, IsAdd);
            return true;
        }
    }
}

/*
 * Moves a skill's runtime tree to a computed point. NPSetRandPos picks one entry from a list of
 * offsets and applies it to a fixed anchor. NPSetSkillPos takes a point from the caster, the skill
 * target, a map fallback or the skill release data, passes it through SkillHelper.CheckPosCheck,
 * adds a facing-mirrored offset and calls SetPosition. The tree's DData blackboard is shared
 * state: NPSetRandPos stores "LockPos" there, and NPSetSkillPos reads "ImpactTarget" and "Target"
 * and writes "AssignFloor" or "AssignColumn". NPSetRandPos keeps its cursor between calls until
 * OnStop clears it.
 */
using System;
using NPBehave;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 随机技能位置偏移
    /// </summary>
    [Serializable]
    [NodeMenuLabel("1_技能位置/随机技能位置偏移")]
    public class NPSetRandPos : NPImpactData
    {
        [CustomLabel("个数")]
        public int Count;
        [CustomLabel("随机")]
        public bool IsRandom;
        [CustomLabel("可重复")]
        public bool IsRepeat;

        /// <summary>
        /// m_Index is the cursor into PosArray in sequential mode, or into m_Array in non-repeating
        /// random mode.
        /// </summary>
        [NonSerialized]
        private int m_Index;
        /// <summary>
        /// Holds the drawn order of indexes for the current non-repeating cycle.
        /// </summary>
        [NonSerialized]
        private int[] m_Array;

        public override bool IsArray => true;
        protected override bool IsChangePos => true;

        public VectorArray PosArray = new VectorArray();

        /// <summary>
        /// Clears the cursor and the drawn order so the next run starts a new cycle from index 0.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            m_Array = null;
            m_Index = 0;
        }

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            ResetOnNewTree();

            ETRuntimeTree runtimeTree = RuntimeTree;
            // An empty offset group logs an error and succeeds without moving anything.
            if (PosArray == null || PosArray.List.Count == 0)
            {
                Log.Error("设置了空的位置组");
                return true;
            }

            // The first call copies the current "Position" into "LockPos". Later calls reuse that
            // anchor instead of reading "Position" again.
            if (!runtimeTree.DData.ContainsKey("LockPos"))
            {
                runtimeTree.DData.Set("LockPos", runtimeTree.DData.QueryFix3("Position"));
            }

            Fix3 pos = runtimeTree.DData.QueryFix3("LockPos");
            int count = PosArray.List.Count;
            int index;
            // Sequential mode walks the list and wraps around: with 3 entries the indexes go 0, 1,
            // 2, 0.
            if (!IsRandom)
            {
                index = m_Index;
                m_Index++;
                if (m_Index >= count)
                {
                    m_Index = 0;
                }
            }
            else if (IsRepeat)
            {
                // Repeat mode draws each index independently from FightRandom, so the same offset
                // can come up twice in a row.
                index = battleField.BattleInfo.FightRandom.Next(count);
            }
            else
            {
                // A fresh selection is drawn whenever the cursor is back at 0. It holds Count
                // indexes, or all of them when Count is 0 or less, and is consumed one per call.
                // With 5 offsets and Count 3, three calls use the selection and the fourth draws a
                // new one.
                if (m_Array == null || m_Index == 0)
                {
                    m_Array = battleField.BattleInfo.FightRandom.SelectNFromM(count, Count > 0 ? Count : count);
                }

                index = m_Array[m_Index];
                m_Index++;
                if (m_Index >= m_Array.Length)
                {
                    m_Index = 0;
                }
            }

            Fix3 offset = PosArray[index].Value;
            // The x offset is mirrored by the caster's Forward: x 2 with Forward -1 becomes -2. A
            // zero x skips the multiply, which gives the same result.
            if (offset.x != Fix64.zero)
            {
                offset.x *= runtimeTree.SubUnit.Forward;
            }

            pos += offset;
            runtimeTree.SetPosition(pos);
            return true;
        }
    }

    /// <summary>
    /// 设置技能位置
    /// </summary>
    [Serializable]
    [NodeMenuLabel("1_技能位置/设置技能位置")]
    public class NPSetSkillPos : NPImpactData
    {
        /// <summary>
        /// The popup attributes take their choices from the Get* properties declared below.
        /// </summary>
        [Popup("GetSkillReleasePos", true)]
        [CustomLabel("目标释放位置")]
        public int ReleasePos;

        [Conditional("GetIsTarget", BoolTest.ShowIfTrue)]
        [Popup("GetEffectPlaces", true)]
        [CustomLabel("单位绑定位置")]
        public int Place;

        [Popup("GetSkillPosCheckType", true)]
        [CustomLabel("位置类型")]
        public int PosType;

        [CustomLabel("以技能目标为主")]
        public bool IsTarget;

        [SerializeReference]
        [SharedValueReference("偏移")]
        public SharedFix3 Offset = new SharedFix3();

        public PopupValues<int> GetSkillReleasePos => BehaviourHelper.GetSkillReleasePos();

        public PopupValues<int> GetEffectPlaces => BehaviourHelper.EffectPlaces;
        public PopupValues<int> GetSkillPosCheckType => BehaviourHelper.SkillPosCheckType;
        /// <summary>
        /// True when IsTarget is ticked or the release position is Target. It shows the Place field
        /// and selects the target branch in both DoArray and Execute.
        /// </summary>
        public bool GetIsTarget => IsTarget || ReleasePos == (int) SkillReleasePos.Target;
        protected override bool IsChangePos => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targetIds)
        {
            ETRuntimeTree runtimeTree = RuntimeTree;
            // When not targeting, the caster's own unit is used as the target.
            if (!GetIsTarget)
            {
                return await DoTarget(battleField, releaseID, runtimeTree.SubUnit);
            }

            // When the tree is flagged "ImpactTarget", the stored "Target" id takes priority over
            // the target list.
            if (runtimeTree.DData.QueryBoolean("ImpactTarget"))
            {
                long targetId = runtimeTree.DData.QueryLong("Target");
                return await DoTarget(battleField, releaseID, battleField.GetUnit(targetId));
            }

            // With no targets, null is passed on.
            if (targetIds == null || targetIds.Count == 0)
            {
                return await DoTarget(battleField, releaseID, null);
            }

            // Only the first target id is used.
            return await DoTarget(battleField, releaseID, battleField.GetUnit(targetIds[0]));
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // The only path that returns false.
            if (UnAvailable)
            {
                return false;
            }

            ETRuntimeTree runtimeTree = RuntimeTree;
            Fix3 pos;
            // Without a target, x comes from the battle field's MoveX, y from the map start row,
            // and z from MapComponent for that row and battle type. The Land place drops y to
            // LandCenterY.
            if (target == null)
            {
                pos.x = battleField.MoveX;
                pos.y = BattleField.BattleInfo.MapStartY;
                pos.z = SingleComponent<MapComponent>.Instance.GetWorldZ(pos.y, (int) BattleField.BattleType);
                MagicPlace place = (MagicPlace) this.Place;
                if (place == MagicPlace.Land)
                {
                    pos.y = battleField.BattleInfo.LandCenterY;
                }
            }
            else
            {
                SkillReleasePos releasePos = (SkillReleasePos) this.ReleasePos;
                DData data = battleField.SkillRelease.Get(releaseID);
                if (GetIsTarget)
                {
                    MagicPlace place = (MagicPlace) this.Place;
                    switch (place)
                    {
                        case MagicPlace.Center:
                            pos = target.CenterPos;
                            break;
                        case MagicPlace.Offset:
                            pos = target.HeadPos;
                            break;
                        case MagicPlace.Hited:
                            pos = target.HitedPos;
                            break;
                        // An airborne target is dropped straight down to LandCenterY, keeping its
                        // x.
                        case MagicPlace.Land:
                            pos = target.Position;
                            if (target.InAir)
                            {
                                pos.y = battleField.BattleInfo.LandCenterY;
                            }

                            break;
                        // An airborne target is projected to LandCenterY along a line of slope ±2.
                        // Facing forward, x 1, y 5 and land 1 give B 7 and x (1-7)/-2 = 3. Facing
                        // backward, the same inputs give B 3 and x -1.
                        case MagicPlace.ObliqueLine2X:
                            pos = target.Position;
                            if (target.InAir)
                            {
                                SkillData skillData = data.Query<SkillData>("SkillData");
                                if (skillData.Forward >= 0)
                                {
                                    Fix64 B = Fix64.New(2) * target.Position.x + target.Position.y;
                                    pos.x = (battleField.BattleInfo.LandCenterY - B) / Fix64.New(-2);
                                }
                                else
                                {
                                    Fix64 B = Fix64.New(-2) * target.Position.x + target.Position.y;
                                    pos.x = (battleField.BattleInfo.LandCenterY - B) / Fix64.New(2);
                                }

                                pos.y = battleField.BattleInfo.LandCenterY;
                            }

                            break;
                        case MagicPlace.MapCenter:
                            pos = target.Position;
                            pos.y = battleField.BattleInfo.MapStartY;
                            pos.z = SingleComponent<MapComponent>.Instance.GetWorldZ(pos.y, (int) battleField.BattleType);
                            break;
                        case MagicPlace.Floor:
                            // isEnemy is true when the skill config's IsEnemy differs from the
                            // caster's current IsEnemyNow.
                            bool isEnemy = (runtimeTree.SkillConfig.IsEnemy == !runtimeTree.SubUnit.IsEnemyNow);
                            pos = SingleComponent<SkillHelper>.Instance.CheckPos(runtimeTree, battleField, isEnemy, target.BattleUnitData.RealFloor);
                            break;
                        // NearFloor moves one floor, 1.2 in y: down from floor 3 or higher, up
                        // from floor 1 or lower. In between it moves up if the floor above has
                        // units, otherwise down. Floor 2 with an empty floor 3 gives y -1.2 and
                        // AssignFloor 1.
                        case MagicPlace.NearFloor:
                            pos = target.Position;
                            int floor = target.BattleUnitData.RealFloor;
                            float yUnit = 1.2f;
                            if (floor >= 3)
                            {
                                pos.y -= yUnit;
                                floor--;
                            }
                            else if (floor <= 1)
                            {
                                pos.y += yUnit;
                                floor++;
                            }
                            else
                            {
                                bool isEnemy2 = (runtimeTree.SkillConfig.IsEnemy == !runtimeTree.SubUnit.IsEnemyNow);
                                int unitsAbove = battleField.BattleInfo.GetFloorNum(isEnemy2, floor + 1);
                                if (unitsAbove > 0)
                                {
                                    pos.y += yUnit;
                                    floor++;
                                }
                                else
                                {
                                    pos.y -= yUnit;
                                    floor--;
                                }
                            }

                            runtimeTree.DData.SetInt("AssignFloor", floor);
                            break;
                        default:
                            pos = target.Position;
                            break;
                    }

                    // Target-derived positions are checked here and checked again after the
                    // branch.
                    pos = SingleComponent<SkillHelper>.Instance.CheckPosCheck(runtimeTree, pos, this.PosType);
                    // LandMore records the column only for guard targets. SiteMore records the
                    // target's floor and overwrites the value NearFloor stored.
                    if (releasePos == SkillReleasePos.LandMore)
                    {
                        if (target.IsGuard)
                        {
                            runtimeTree.DData.SetInt("AssignColumn", target.BattleUnitData.Column);
                        }
                    }
                    else if (releasePos == SkillReleasePos.SiteMore)
                    {
                        runtimeTree.DData.SetInt("AssignFloor", target.BattleUnitData.RealFloor);
                    }
                }
                else
                {
                    // Without target mode, the position comes from the release's SkillData.
                    // SiteMore assigns the floor returned by GetMaxUnitFloor for the side chosen
                    // by the config and caster.
                    SkillData skillData = data.Query<SkillData>("SkillData");
                    pos = skillData.GetPosition(releasePos);
                    if (releasePos == SkillReleasePos.SiteMore)
                    {
                        bool isEnemy = (skillData.Config.IsEnemy == !runtimeTree.SubUnit.IsEnemyNow);
                        int floor = BattleField.BattleInfo.GetMaxUnitFloor(isEnemy);
                        runtimeTree.DData.SetInt("AssignFloor", floor);
                    }
                }
            }

            pos = SingleComponent<SkillHelper>.Instance.CheckPosCheck(runtimeTree, pos, this.PosType);
            // The offset's x is always multiplied by Forward, so offsets are authored for a caster
            // facing forward.
            Fix3 offset = Offset.Value;
            offset.x *= runtimeTree.SubUnit.Forward;
            pos += offset;
            runtimeTree.SetPosition(pos);
            return true;
        }
    }
}

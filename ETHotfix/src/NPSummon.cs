/*
 * Summons units as a skill effect. DoArray takes the unit id, count, cap and stat ratios either
 * from the skill's config or from this node's fields, works out a spawn position for each unit
 * from SummonPos, and creates the unit. It then applies custom motions, skin model and AI, and
 * records the id both on the shared SkillData and in the list that becomes the skill's targets.
 * The loop awaits the frame timer after each unit and stops once the node is unavailable. GetUnits
 * and GetSkinUnits report which unit ids and skin models this node may create.
 */
using System;
using System.Collections.Generic;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    //技能召唤单位
    [Serializable]
    [NPBehave.NodeMenuLabel("召唤单位")]
    public class NPSummon : NPImpactData
    {
        /// <summary>
        /// Inverse of IsConfig; the Conditional attributes on the fields below use it to show the
        /// hand-entered summon settings only while the config is not read.
        /// </summary>
        public bool GetCustomConfig => !IsConfig;
        
        [CustomLabel("是否读取配置")]
        public bool IsConfig;

        /// <summary>
        /// Stored as an int and cast to SkillSubType when passed to CreateSummonData; the popup
        /// offers these four values.
        /// </summary>
        [Popup(new int[]{(int)SkillSubType.通用继承, (int)SkillSubType.读取配置, (int)SkillSubType.继承无敌, (int)SkillSubType.召唤物品}, new string[]{"通用继承", "读取配置", "无敌", "物品"})]
        [CustomLabel("召唤类型")]
        public int SummonType;

        [CustomLabel("召唤物ID")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public int SummonId;
        
        /// <summary>
        /// When non-empty, every loop iteration in DoArray draws its unit id from this list with
        /// the battle's FightRandom, overriding both SummonId and the configured id.
        /// </summary>
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "随机召唤物列表")]
        public IntList SummonIds = new IntList();
        
        [CustomLabel("召唤数量")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public int SummonNum;

        /// <summary>
        /// A positive cap limits how many of this skill's summons may exist: the count is cut to
        /// the cap minus SummonUnit's length, and zero or less means no cap.
        /// </summary>
        [CustomLabel("数量上限")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public int SummonUpper;

        [CustomLabel("伤害比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float DamagePercent;

        [CustomLabel("血量比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float HpPercent;

        [CustomLabel("物防比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float DefPercent;

        [CustomLabel("法抗比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float ResPercent;

        [CustomLabel("暴击比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float CritPercent;

        [CustomLabel("攻速比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float AtkSpeedPercent;

        [CustomLabel("命中比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float HitPercent;

        [CustomLabel("闪避比例")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float DodgePercent;

        /// <summary>
        /// This and the ratio fields above are written into the runtime tree's DData as Fix64
        /// values only when IsConfig is false.
        /// </summary>
        [CustomLabel("生存时间")]
        [Conditional("GetCustomConfig", BoolTest.ShowIfTrue)]
        public float SummonTime;

        [CustomLabel("召唤物出场动画")]
        public string SummonAnim;

        [Popup("GetSummonPos", true)]
        [CustomLabel("目标释放位置")]
        public int SummonPos;
        public PopupValues<int> GetSummonPos => BehaviourHelper.GetSummonPos();

        [CustomLabel("生存不扣血")]
        public bool NoLifeHp;
        
        /// <summary>
        /// When set, each spawn position is passed through CheckBattleFieldPos; in explore battles
        /// this happens even when unset, except for the one unit id excluded in DoArray.
        /// </summary>
        [CustomLabel("限制战场内")]
        public bool BattleFieldLimit;
        
        [CustomLabel("忽略地面高度限制")]
        public bool IgnoreLand;
        
        /// <summary>
        /// When set, a summon whose spawned z differs from the computed position's z is moved back
        /// to the computed position.
        /// </summary>
        [CustomLabel("原始Z值")]
        public bool IsOriginZ;
        
        [CustomLabel("是否自定义AI")]
        public bool IsCustomAI;

        [CustomLabel("自定义动画")]
        public bool IsCustomAnim;

        [Conditional("IsCustomAnim", BoolTest.ShowIfTrue)]
        [CustomLabel("待机动画")]
        public string IdleAnim;

        [Conditional("IsCustomAnim", BoolTest.ShowIfTrue)]
        [CustomLabel("移动动画")]
        public string MoveAnim;

        [Conditional("IsCustomAnim", BoolTest.ShowIfTrue)]
        [CustomLabel("攻击动画")]
        public string AtkAnim;

        [Conditional("IsCustomAnim", BoolTest.ShowIfTrue)]
        [CustomLabel("技能动画")]
        public string SkillAnim;

        /// <summary>
        /// Stored as Motion_SkillAtkNum only when greater than zero.
        /// </summary>
        [Conditional("IsCustomAnim", BoolTest.ShowIfTrue)]
        [CustomLabel("技能攻击动画个数（SkillAtk)")]
        public int SkillAtkNum;
        
        [Conditional("IsCustomAnim", BoolTest.ShowIfTrue)]
        [CustomLabel("死亡动画")]
        public string DieAnim;

        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "指定行数")]
        [Conditional("GetIsAssignRows", BoolTest.ShowIfTrue)]
        public IntList AssignRows= new IntList();
        public bool GetIsAssignRows => SummonPos == (int)SummonPosType.指定行随机列;

        [SharedValueReference("位置偏移")]
        [SerializeReference]
        [Conditional("GetIsOffset", BoolTest.ShowIfTrue)]
        public SharedFix3 CustomOffset= new SharedFix3();
        /// <summary>
        /// Modes that read CustomOffset; its x is scaled by skillData.Forward wherever the offset
        /// is applied in DoArray.
        /// </summary>
        public bool GetIsOffset => SummonPos == (int)SummonPosType.召唤者位置 || SummonPos == (int)SummonPosType.单位位置随机 || 
            SummonPos == (int)SummonPosType.召唤者指定位置 || SummonPos == (int)SummonPosType.随机队列;
        
        [SharedValueReference("出生位置")]
        [SerializeReference]
        [Conditional("GetIsCustom", BoolTest.ShowIfTrue)]
        public SharedFix3 CustomPos = new SharedFix3();
        public bool GetIsCustom => SummonPos == (int)SummonPosType.自定义位置;
        
        /// <summary>
        /// Skins and SkinModels are parallel lists: a skin at one index maps to the model at the
        /// same index, both in DoArray and in GetSkinUnits.
        /// </summary>
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "皮肤支持")]
        public StringList Skins=new StringList();
        
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "对应模型")]
        public StringList SkinModels=new StringList();

        protected override bool IsChangeTargets => true;

        /// <summary>
        /// Returns true on every path shown; the early exits happen when there is nothing to summon
        /// or the cap is already reached.
        /// </summary>
        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            var runtimeTree = RuntimeTree;
            var releaseData = battleField.SkillRelease.Get(releaseID);
            var skillData = releaseData.Query<SkillData>("SkillData");
            int summonId;
            int summonNum;
            int upper;


            DData data;
            // With IsConfig, the unit id, count, cap and stat data come from the skill's own
            // config and SkillData; otherwise the node's fields are used and its stat ratios are
            // written into the runtime tree's DData, which is later passed to CreateSummonData.
            if (IsConfig)
            {
                data = skillData.Config.Other;
                summonId = skillData.SummonId;
                summonNum = skillData.SummonNum;
                upper = skillData.SummonUpper;
            }
            else
            {
                summonId = SummonId;
                summonNum = SummonNum;
                upper = SummonUpper;

                data = RuntimeTree.DData;

                data.SetFix64("SummonTime", SummonTime);
                data.SetFix64("SummonDamage", DamagePercent);
                data.SetFix64("SummonHpPercent", HpPercent);
                data.SetFix64("SummonDefPercent", DefPercent);
                data.SetFix64("SummonResPercent", ResPercent);
                data.SetFix64("SummonCrit", CritPercent);
                data.SetFix64("SummonAtkSpeed", AtkSpeedPercent);
                data.SetFix64("SummonHit", HitPercent);
                data.SetFix64("SummonDodge", DodgePercent);
            }
            if (NoLifeHp)
            {
                data.SetBoolean("NoLifeHp", true);
            }

            // A zero count exits before the summon arrays are created.
            if (summonNum == 0) { return true; }
            
            //初始化召唤物数组
            if (skillData.SummonUnit == null)
            {
                // Both arrays are created only when missing, so later releases of the same skill
                // reuse them.
                skillData.SummonUnit = LongArray.Create(summonNum);
            }
            if (skillData.InSummonUnit == null)
            {
                skillData.InSummonUnit = LongArray.Create(summonNum);
            }
            //刷新召唤物数组
            skillData.RefreshSummon();
            if (upper > 0)
            {
                // Example: summonNum 3, upper 5 and 4 tracked summons give min(3, 1) = 1; with 5
                // or more tracked the result is zero or negative and the method returns.
                summonNum = Math.Min(summonNum, upper - skillData.SummonUnit.Length);
            }

            if (summonNum <= 0) { return true; }

            Fix3 position = Fix3.zero;
            if (GetIsCustom)
            {
                position = CustomPos.Value;
                position.x *= skillData.Forward;
            }
            else
            {
                if (SummonPos == (int) SummonPosType.召唤者位置)
                {
                    position = RuntimeTree.SubUnit.Position;
                }
                else
                {
                    // Modes other than the summoner's own position start from the Position value
                    // stored in the runtime tree's DData.
                    position = runtimeTree.DData.QueryFix3("Position");
                }

                if (GetIsOffset)
                {
                    var offset = CustomOffset.Value;
                    offset.x *= skillData.Forward;
                    position += offset;
                }
            }

            // Checked once before the loop; when true, each created summon fires the SummonSkill
            // trigger.
            bool hasSummonTrigger = skillData.SkillComponent.ExistTriggerSkill(RefTriggerType.SummonSkill, releaseID);
            // Collects only the units actually created, so ids skipped for a bad config or cut off
            // by UnAvailable are not made targets.
            var summonedIds = LongArray.Create(summonNum);
            var summonLv = SkillHelper.Instance.GetSummonLv(skillData);
            for (int i = 0; i < summonNum; i++)
            {
                if (UnAvailable) { break; }
                if (SummonIds.Count > 0)
                {
                    summonId = SummonIds[battleField.BattleInfo.FightRandom.Next(SummonIds.Count)];
                }

                var unitConfig = UnitConfigCategory.Instance.Get(summonId);
                if (unitConfig == null)
                {
                    // A missing unit config logs and skips this iteration, including its frame
                    // wait.
                    Log.Error($"[{skillData.SkillID}]配置了错误的召唤单位: {summonId}");
                    continue;
                }

                //创建对象
                int row = -1;
                // A row of -1 means no grid placement unless a mode below sets one. With
                // AssignRows [0, 2] and three summons, the rows are 0, 2, 0.
                if (SummonPos == (int)SummonPosType.指定行随机列 && AssignRows.Count > 0)
                {
                    row = AssignRows[i % AssignRows.Count];
                }
                if (SummonPos == (int)SummonPosType.目标队列 || SummonPos == (int)SummonPosType.召唤者指定位置)
                {
                    //目标队列:循环同一行
                    int maxRow = MapComponent.Instance.GetMaxRow(unitConfig.UnitSite);
                    if (summonNum == 1)
                    {
                        // A single summon takes a random row from the summoning unit's Random
                        // rather than the battle's FightRandom.
                        row = skillData.Unit.Random.Next(maxRow);
                    }
                    else
                    {
                        // Summons are spread evenly over the rows. For example, maxRow 6 and
                        // summonNum 3 give rowStep 2 and rows 1,3,5. If summonNum is greater than
                        // maxRow, rowStep is 0 and row is -1, so the row-based placement below is
                        // skipped.
                        int rowStep = maxRow / summonNum;
                        row = ((i + 1) * rowStep - 1) % maxRow;
                    }
                }
                if (SummonPos == (int)SummonPosType.中间队列)
                {
                    int maxRow = MapComponent.Instance.GetMaxRow(unitConfig.UnitSite);
                    // Integer division picks the middle row, e.g. maxRow 5 gives row 2 and maxRow
                    // 6 gives row 3.
                    row = maxRow / 2;
                }
                //召唤者偏移
                if (SummonPos == (int)SummonPosType.召唤者位置)
                {
                    // This mode resets the position to the summoner's for each unit, adds only the
                    // offset's x, and uses a positive offset y as the spacing for vertical
                    // stacking.
                    position = RuntimeTree.SubUnit.Position;
                    var offset = CustomOffset.Value;
                    offset.x *= skillData.Forward;
                    position.x += offset.x;
                    //处理纵向叠加
                    if (offset.y > 0)
                    {
                        // Stacking trace: with 3 summons, i 0 stays at the summoner's y, i 1 goes
                        // to +y and i 2 to -y; with 2 summons, i 0 goes to +y and i 1 to -y.
                        // Further units alternate at 2y, 3y and so on.
                        int seq = 0; int flag = 0;
                        if (summonNum % 2 != 0)
                        {
                            if (i == 0)
                            {
                                offset.y = 0;
                                seq = 0;
                            }
                            else
                            {
                                seq = (i - 1) / 2 + 1;
                                flag = (i - 1) % 2;
                            }
                        }
                        else
                        {
                            seq = i / 2 + 1;
                            flag = i % 2;
                        }

                        if (seq > 0)
                        {
                            if (flag == 1)
                            {
                                seq = -seq;
                            }
                            position.y +=offset.y * seq;
                        }
                    }

                }
                //随机队列偏移
                if (SummonPos == (int)SummonPosType.随机队列)
                {
                    var maxRow = MapComponent.Instance.GetMaxRow(unitConfig.UnitSite);
                    row = battleField.BattleInfo.FightRandom.Next(maxRow);
                }
                if (row >= 0)
                {
                    // Grid placement replaces any position computed above. The random-row mode
                    // then keeps the grid's other axes but takes x from the summoner plus the
                    // scaled offset x, while the summoner-designated mode adds the whole scaled
                    // offset.
                    position = SkillHelper.Instance.GetSummonPos(skillData, summonId, row, Fix64.zero);
                    if (SummonPos == (int)SummonPosType.随机队列)
                    {
                        position.x = RuntimeTree.SubUnit.Position.x + CustomOffset.Value.x * skillData.Forward;
                    }
                    else if (SummonPos == (int)SummonPosType.召唤者指定位置)
                    {
                        var offset = CustomOffset.Value;
                        offset.x *= skillData.Forward;
                        position += offset;
                    }
                }
                bool clampToField = BattleFieldLimit;
                // In explore battles clamping is forced on for every unit id other than the one
                // excluded here.
                if (!clampToField && battleField.BattleType == BattleType.Explore) 
                {
                    clampToField = unitConfig.Id != 19037;//探索技能 召唤有位移，特殊处理
                }

                if (clampToField)
                {
                    position = battleField.CheckBattleFieldPos(position, unitConfig);
                }
                
                //生成召唤对象数据
                var unitData = battleField.BattleUnit.CreateSummon(skillData.Unit.TeamData, summonId,summonLv);
                // Each custom motion is stored only when its string is non-empty, leaving the
                // unit's defaults for blank fields.
                if (IsCustomAnim)
                {
                    var motion = IdleAnim;
                    if (!string.IsNullOrEmpty(motion))
                    {
                        unitData.BattleData.SetOther("Motion_Idle", motion);
                    }
                    motion = MoveAnim;
                    if (!string.IsNullOrEmpty(motion))
                    {
                        unitData.BattleData.SetOther("Motion_Move", motion);
                    }
                    motion = AtkAnim;
                    if (!string.IsNullOrEmpty(motion))
                    {
                        unitData.BattleData.SetOther("Motion_Attack", motion);
                    }
                    motion = SkillAnim;
                    if (!string.IsNullOrEmpty(motion))
                    {
                        unitData.BattleData.SetOther("Motion_Skill", motion);
                    }
                    motion = DieAnim;
                    if (!string.IsNullOrEmpty(motion))
                    {
                        unitData.BattleData.SetOther("Motion_Die", motion);
                    }

                    var atkNum = SkillAtkNum;
                    if (atkNum > 0)
                    {
                        unitData.BattleData.SetOther("Motion_SkillAtkNum", atkNum);
                    }
                }
                // CreateSummonData returns the data used from here on; the summon type and the
                // stat data chosen above are passed to it.
                unitData = SkillHelper.Instance.CreateSummonData(unitData
                    , skillData.Config, skillData.Unit.UnitData
                    , (SkillSubType) SummonType, data, releaseID);
                
                //皮肤替代
                if (runtimeTree.SubUnit?.UnitData != null)                         
                {
                    // GetSyncSkin picks a skin from Skins; when the same index exists in
                    // SkinModels that model is used, otherwise the skin string itself is passed to
                    // RefreshConfigModel.
                    var skin = runtimeTree.SubUnit.UnitData.GetSyncSkin(Skins?.List);
                    if (skin != null)
                    {
                        var index = Skins.IndexOf(skin);
                        if (index >=0 && SkinModels !=null && SkinModels.Count>index)
                        {
                            skin = SkinModels[index];
                        }
                        
                        unitData.DisplayCfg.RefreshConfigModel(skin);
                    }
                }
                
                //出生动作
                string idle = IsCustomAnim ? IdleAnim : "Idle";
                //生成召唤对象实例
                var summonUnit = SkillHelper.Instance.AfterCreateSummonData(skillData, 
                    releaseID, position, unitData, SummonAnim, idle,IgnoreLand);

                if (IsOriginZ)
                {
                    if (summonUnit.Position.z != position.z)
                    {
                        summonUnit.RefreshCustomPosition(position);
                    }
                }
                if (IsCustomAI)
                {
                    summonUnit.RefreshCustomAI(true);
                }
                // SummonUnit keeps the ids across releases for the cap check, while summonedIds
                // holds only this call's units.
                skillData.SummonUnit.Add(summonUnit.Id);
                summonedIds.Add(summonUnit.Id);
                if (hasSummonTrigger)
                {
                    skillData.SkillComponent.OnTriggerSkill(RefTriggerType.SummonSkill, releaseID, summonUnit);
                }

                // Max HP is added to UpdateHp only when the release already holds that key.
                if (releaseData.ContainsKey("UpdateHp"))
                {
                    releaseData.AddLong("UpdateHp", summonUnit.MaxHp);
                }
                
                // This condition holds for every i in the loop, so a one-frame wait follows each
                // created summon, including the last; UnAvailable is checked again after it.
                if (i <= summonNum - 1)
                {
                    await skillData.BattleField.FrameTimer.WaitAsync(1);
                    if (UnAvailable) { break; }
                }

            }

            // The created ids become the skill's targets; the array is empty if nothing was
            // created.
            SetSkillTargets(summonedIds);
            return true;
        }

        /// <summary>
        /// Lists SummonId when positive plus every entry of SummonIds, duplicates included; ids
        /// read from config when IsConfig is set are not part of it.
        /// </summary>
        public override List<int> GetUnits()
        {
            var list = new List<int>();
            if (SummonId > 0)
            {
                list.Add(SummonId);
            }

            if (SummonIds != null && SummonIds.Count > 0)
            {
                list.AddRange(SummonIds.List);
            }

            return list;
        }

        /// <summary>
        /// Builds one entry per distinct unit id; each gets the Skins-to-SkinModels map only when
        /// both lists are non-empty and equally long, otherwise an empty map. A repeated skin name
        /// keeps its last model.
        /// </summary>
        public override Dictionary<int, Dictionary<string, string>> GetSkinUnits()
        {
            var dict = new Dictionary<int, Dictionary<string, string>>();
            var units = this.GetUnits();
            for (int i = 0; i < units.Count; i++)
            {
                if (!dict.ContainsKey(units[i]))
                {
                    dict[units[i]] = new Dictionary<string, string>();

                    if (this.Skins != null && this.Skins.Count > 0 &&
                        this.SkinModels != null && this.SkinModels.Count == this.Skins.Count)
                    {
                        for (int j = 0; j < this.Skins.Count; j++)
                        {
                            dict[units[i]][this.Skins[j]] = this.SkinModels[j];
                        }
                    }
                }
            }
            return dict;
        }
        
        
    }
}

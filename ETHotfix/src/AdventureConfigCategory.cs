/*
 * Builds, for each adventure level, the full list of attributes a player holds at that level, plus
 * a per-level map of battle attributes by name. OnInitialized walks dict in enumeration order,
 * clones the list of level key − 1, adds the current row's attributes from
 * AdventureConfig.GetAttrs, marks each entry New, Grow or Normal, and sorts the result.
 * AdventureConfig reads its columns on first property access through Initialize and resolves its
 * Attrs ids through AdventureAttrConfigCategory. VipAttrInfo wraps one attribute with its state
 * and the index it was first created with, and those two make its sort score.
 */
using ETModel;
using System;
using System.Collections.Generic;

namespace ETHotfix
{
	/// <summary>
	/// Adventure.xlsx
	/// </summary>
	[ConfigAttribute(-1073741568)]
	public class AdventureConfigCategory : ACategory<AdventureConfig>
	{
		/// <summary>
		/// Level to the cumulative, sorted attribute list for that level.
		/// </summary>
		protected Dictionary<int /* Level */, List<VipAttrInfo>> m_LevelAttrs;
		/// <summary>
		/// Level to battle attribute name to entry; the entries are the same objects held in that
		/// level's m_LevelAttrs list, so a value raised through one is seen through the other.
		/// </summary>
		protected Dictionary<int /* Level */, Dictionary<string /* Attr */, VipAttrInfo>> m_BattleAttrs;

        public static AdventureConfigCategory Instance;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The counter is shared by all levels and never reset, so each index marks the order
            // in which an attribute first appeared across the whole table, and clones keep their
            // index. Example: level 1 creates A and B as 1 and 2, and a new C at level 2 gets 3.
            int initIndex = 1; //0 用作表现项的索引
            m_LevelAttrs = new Dictionary<int, List<VipAttrInfo>>();
            m_BattleAttrs = new Dictionary<int, Dictionary<string, VipAttrInfo>>();
            foreach (var kv in dict)
            {
                // 每一级增加的属性
                var attrs = new List<VipAttrInfo>(); // 合并之后的属性
                m_LevelAttrs.Add(kv.Key, attrs);
                
                var battleAttrs = new Dictionary<string, VipAttrInfo>(); // 合并战力加成的属性
                m_BattleAttrs.Add(kv.Key, battleAttrs);

                int mergeCount = 0;

                // 先合并前一级的属性
                var preAttrs = m_LevelAttrs.GetValue(kv.Key - 1);
                // The previous level is found only if key − 1 was already visited earlier in this
                // loop; otherwise this level starts empty and every attribute is created as New.
                if (preAttrs != null)
                {
                    // Only these carried-over entries are searched when merging below, so two
                    // entries with the same name in the current row are not merged with each
                    // other.
                    mergeCount = preAttrs.Count;
                    foreach (var item in preAttrs)
                    {
                        // Clone makes a new VipAttrInfo with Normal state and the same Index, so
                        // setting state for this level leaves the previous level's entry alone.
                        attrs.Add(item.Clone()); // * 克隆
                        
                        if (item.Data.IsBattle)
                        {
                            // Points the battle map at the clone just added, so a later Grow merge
                            // updates the object this map returns.
                            battleAttrs[item.Data.Attr] = attrs[attrs.Count - 1];
                        }
                    }
                }

                // 当前级相对前一级增加的属性
                var allAttr = kv.Value.GetAttrs();
                foreach (var attrInfo in allAttr) 
                {
                    #region 特殊情况
                    // These two attributes are always added as new entries, never merged, and
                    // never put in the battle map even when they are battle attributes.
                    if (attrInfo.Attr == "ExtUnlock" || attrInfo.Attr == "ExtBonus")
                    {
                        attrs.Add(VipAttrInfo.Create(attrInfo, initIndex++, VipAttrInfo.New)); // * 创建
                        continue;
                    }
                    #endregion
                    
                    // No previous level: each attribute is created as New.
                    if (mergeCount == 0)
                    {
                        var data = VipAttrInfo.Create(attrInfo, initIndex++, VipAttrInfo.New); // * 创建
                        attrs.Add(data);

                        if (attrInfo.IsBattle)
                        {
                            battleAttrs[attrInfo.Attr] = data;
                        }
                        continue;
                    }

                    bool merged = false;
                    for (int i = 0; i < mergeCount; i++)
                    {
                        var data = attrs[i];
                        if (data.Data.Attr == attrInfo.Attr)
                        {
                            merged = true;
                            // Adds the row's increment to the carried value. Example: the previous
                            // level holds Atk 10 and this row adds 5, so this level shows Atk 15
                            // with state Grow.
                            data.Data.Value += attrInfo.Value;
                            data.State = VipAttrInfo.Grow;
                            break;
                        }
                    }

                    // A name the previous level did not hold is created as New with the next
                    // index.
                    if (!merged) // 未能合并
                    {
                        var data = VipAttrInfo.Create(attrInfo, initIndex++, VipAttrInfo.New); // * 创建
                        attrs.Add(data);
                        
                        if (attrInfo.IsBattle)
                        {
                            battleAttrs[attrInfo.Attr] = data;
                        }
                    }
                }

                // Sorting runs after all merges for this level, and the next level clones this
                // sorted list.
                attrs.SortQ(VipAttrInfo.GetSortScore, true); // * 排序
            }
        }

        public List<VipAttrInfo> GetLevelAttrs(int level)
        {
            return m_LevelAttrs.GetValue(level);
        }

        public Dictionary<string, VipAttrInfo> GetBattleAttrs(int level)
        {
            return m_BattleAttrs.GetValue(level);
        }

        /// <summary>
        /// 达到最大等级的属性
        /// </summary>
        public List<VipAttrInfo> GetFinalAttrs()
        {
            // MaxId comes from the base category, so this is the cumulative list of the highest
            // level id.
            return m_LevelAttrs.GetValue(MaxId);
        }

        /// <summary>
        /// 取最终属性属性值
        /// </summary>
        public int GetFinalAttr(string attrKey)
        {
            var attrs = GetFinalAttrs();
            int result = 0;

            // Returns 0 both when no final list exists and when no entry has the given name; only
            // the first match is read.
            if (attrs != null)
            {
                foreach (var attr in attrs)
                {
                    if (attr.Data.Attr == attrKey)
                    {
                        result = attr.Data.Value.int_value; // * 整数型
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取属性解锁等级
        /// </summary>
        public int GetAttrUnlockLevel(string attr)
        {
            int level = 0;

            // Scans levels in Values enumeration order and returns the Id of the first one whose
            // Attrs ids resolve to an attribute with this name, or 0 when none does.
            foreach (var item in Values)
            {
                var attrs = item.Attrs; // BaseAttr.id
                int len = attrs.Length;

                for (int i = 0; i < len; i++)
                {
                    var attrRes = AdventureAttrConfigCategory.Instance.Get(attrs[i]);

                    // Ids with no attribute config are skipped.
                    if (attrRes is object && attrRes.Attr == attr)
                    {
                        level = item.Id;
                        break;
                    }
                }

                if (level > 0)
                {
                    break;
                }
            }

            return level;
        }

		/// <summary>
		/// Row type and file name reported to the base category.
		/// </summary>
		public override Type ConfigType { get { return typeof(AdventureConfig); } }
		public override string ConfigFile { get{ return "AdventureConfig"; } }
        public override void EndInit()
		{
            base.EndInit();
            
			// Instance is set only after base.EndInit has run, so code reading it before then sees
			// no table.
			Instance = this;
		}
	}

    /// <summary>
	/// 属性数据
	/// </summary>
    public class VipAttrInfo
    {
        /// <summary>
        /// 属性没有变化
        /// </summary>
        public const int Normal = 0;
		/// <summary>
		/// 属性在增长
		/// </summary>
		public const int Grow = 1;
		/// <summary>
        /// 属性是最新的
        /// </summary>
        public const int New = 2;

		/// <summary>
        /// 状态
        /// </summary>
        public int State;
		/// <summary>
        /// 初始顺序
        /// </summary>
        public int Index;
		/// <summary>
        /// 数据
        /// </summary>
        public AttrInfo Data;


        /// <summary>
        /// 是否是增长的
        /// </summary>
        public bool IsGrow => State == Grow;
		/// <summary>
        /// 是否是新的
        /// </summary>
        public bool IsNew => State == New;
		/// <summary>
        /// 是否是没有变化的
        /// </summary>
        public bool IsNormal => State == Normal;

        /// <summary>
        /// Stores the given AttrInfo as is, without copying.
        /// </summary>
        public static VipAttrInfo Create(AttrInfo attr, int index, int state)
        {
			var data = new VipAttrInfo();
			data.Data = attr;
			data.Index =index;
			data.State =state;
            return data;
        }

        /// <summary>
        /// Keeps Index, resets State to Normal and uses Data.Clone() for the data.
        /// </summary>
        public VipAttrInfo Clone()
        {
            return Create(Data.Clone(), Index, VipAttrInfo.Normal);
        }

        public override string ToString()
        {
            return $"{Index}:{State}:{Data}";
        }

        public static ulong GetSortScore(VipAttrInfo data)
        {
            // The arguments give Index a 10-bit field at offset 0 and State a 3-bit field at
            // offset 10, so State sits in the higher bits and decides the order before Index.
            ulong score = 0;
            score.SetSortValueBits(0, 10, data.Index);
            score.SetSortValueBits(10, 3, data.State, true);
            return score;
        }
    }



	public class AdventureConfig : IConfig
	{
        /// <summary>
        /// Built on the first GetAttrs call and kept afterwards.
        /// </summary>
        private List<AttrInfo> m_AttrInfos;
        /// <summary>
        /// Built on the first GetBattleAttrs call and kept afterwards.
        /// </summary>
        private List<AttrInfo> m_BattleAttrInfos;

        protected int m_Exp;
        protected int m_Icon;
        protected string m_Key;
        protected int[] m_Attrs;
        protected string m_Attr1;
        protected Fix64 m_Value1;
        protected string m_Attr2;
        protected Fix64 m_Value2;
        protected string m_Attr3;
        protected Fix64 m_Value3;
        protected string m_Attr4;
        protected Fix64 m_Value4;
        protected string m_Attr5;
        protected Fix64 m_Value5;
        protected string m_Attr6;
        protected Fix64 m_Value6;

        public AdventureConfig()
        {
            // Every adventure row is marked with m_HasBonus false.
            m_HasBonus = false;
        }

        /// <summary>
        /// 取多个子属性
        /// </summary>
        public List<AttrInfo> GetAttrs()
        {
            // Lazy build; calling BuildMulti directly replaces the cached list.
            if (m_AttrInfos == null)
            {
                BuildMulti();
            }
            return m_AttrInfos;
        }

        /// <summary>
        /// 构建多个子属性
        /// </summary>
        public void BuildMulti()
        {
            m_AttrInfos = new List<AttrInfo>();

            for (int i = 0, length = this.Attrs.Length; i < length; i++)
            {
                // Ids that resolve to no attribute config are left out, so the list can be shorter
                // than Attrs; each entry takes the name, value and item of the resolved config.
                var res = AdventureAttrConfigCategory.Instance.Get(this.Attrs[i]);
                if (res is object)
                {
                    m_AttrInfos.Add(AttrInfo.New(res.Attr, res.Value, res.Item));
                }
            }
        }

        public List<AttrInfo> GetBattleAttrs()
        {
            if (m_BattleAttrInfos == null)
            {
                BuildBattleAttrs();
            }
            return m_BattleAttrInfos;
        }

        public void BuildBattleAttrs()
        {
            m_BattleAttrInfos = new List<AttrInfo>();
            // Only slots with a positive value are added, in slot order. Example: Value1 = 0 and
            // Value2 = 3 give a single entry, for Attr2 with value 3; the third argument is always
            // 0.
            if (Value1 > 0)
            {
                m_BattleAttrInfos.Add(AttrInfo.New(Attr1, Value1, 0));
            }
            if (Value2 > 0)
            {
                m_BattleAttrInfos.Add(AttrInfo.New(Attr2, Value2, 0));
            }
            if (Value3 > 0)
            {
                m_BattleAttrInfos.Add(AttrInfo.New(Attr3, Value3, 0));
            }
            if (Value4 > 0)
            {
                m_BattleAttrInfos.Add(AttrInfo.New(Attr4, Value4, 0));
            }
            if (Value5 > 0)
            {
                m_BattleAttrInfos.Add(AttrInfo.New(Attr5, Value5, 0));
            }
            if (Value6 > 0)
            {
                m_BattleAttrInfos.Add(AttrInfo.New(Attr6, Value6, 0));
            }
        }

        /// <summary>
        /// 经验
        /// </summary>
        public int Exp
        {
            get
            {
                // Every getter calls Initialize first, so the first read of any property fills all
                // columns at once.
                Initialize();
                return m_Exp;
            }
            protected set { m_Exp = value; }
        }

        /// <summary>
        /// 图标
        /// </summary>
        public int Icon
        {
            get
            {
                Initialize();
                return m_Icon;
            }
            protected set { m_Icon = value; }
        }

        /// <summary>
        /// 键
        /// </summary>
        public string Key
        {
            get
            {
                Initialize();
                return m_Key;
            }
            protected set { m_Key = value; }
        }

        /// <summary>
        /// 属性Id列表
        /// </summary>
        public int[] Attrs
        {
            get
            {
                Initialize();
                return m_Attrs;
            }
            protected set { m_Attrs = value; }
        }

        /// <summary>
        /// 战力属性1
        /// </summary>
        public string Attr1
        {
            get
            {
                Initialize();
                return m_Attr1;
            }
            protected set { m_Attr1 = value; }
        }

        /// <summary>
        /// 战力属性值1
        /// </summary>
        public Fix64 Value1
        {
            get
            {
                Initialize();
                return m_Value1;
            }
            protected set { m_Value1 = value; }
        }

        /// <summary>
        /// 战力属性2
        /// </summary>
        public string Attr2
        {
            get
            {
                Initialize();
                return m_Attr2;
            }
            protected set { m_Attr2 = value; }
        }

        /// <summary>
        /// 战力属性值2
        /// </summary>
        public Fix64 Value2
        {
            get
            {
                Initialize();
                return m_Value2;
            }
            protected set { m_Value2 = value; }
        }

        /// <summary>
        /// 战力属性3
        /// </summary>
        public string Attr3
        {
            get
            {
                Initialize();
                return m_Attr3;
            }
            protected set { m_Attr3 = value; }
        }

        /// <summary>
        /// 战力属性值3
        /// </summary>
        public Fix64 Value3
        {
            get
            {
                Initialize();
                return m_Value3;
            }
            protected set { m_Value3 = value; }
        }

        /// <summary>
        /// 战力属性4
        /// </summary>
        public string Attr4
        {
            get
            {
                Initialize();
                return m_Attr4;
            }
            protected set { m_Attr4 = value; }
        }

        /// <summary>
        /// 战力属性值4
        /// </summary>
        public Fix64 Value4
        {
            get
            {
                Initialize();
                return m_Value4;
            }
            protected set { m_Value4 = value; }
        }

        /// <summary>
        /// 战力属性5
        /// </summary>
        public string Attr5
        {
            get
            {
                Initialize();
                return m_Attr5;
            }
            protected set { m_Attr5 = value; }
        }

        /// <summary>
        /// 战力属性值5
        /// </summary>
        public Fix64 Value5
        {
            get
            {
                Initialize();
                return m_Value5;
            }
            protected set { m_Value5 = value; }
        }

        /// <summary>
        /// 战力属性6
        /// </summary>
        public string Attr6
        {
            get
            {
                Initialize();
                return m_Attr6;
            }
            protected set { m_Attr6 = value; }
        }

        /// <summary>
        /// 战力属性值6
        /// </summary>
        public Fix64 Value6
        {
            get
            {
                Initialize();
                return m_Value6;
            }
            protected set { m_Value6 = value; }
        }

        /// <summary>
        /// Returns false when already initialized; otherwise it reads every column through the
        /// protected setters, which write the fields without calling Initialize again, and then
        /// returns base.Initialize().
        /// </summary>
        public override bool Initialize()
        {
            if (m_Initialized)
            {
                return false;
            }

            Exp = QueryInt("Exp");
            Icon = QueryInt("Icon");
            Key = QueryString("Key");
            Attrs = QueryIntArrayS("Attrs");
            Attr1 = QueryString("Attr1");
            Value1 = QueryFix64("Value1");
            Attr2 = QueryString("Attr2");
            Value2 = QueryFix64("Value2");
            Attr3 = QueryString("Attr3");
            Value3 = QueryFix64("Value3");
            Attr4 = QueryString("Attr4");
            Value4 = QueryFix64("Value4");
            Attr5 = QueryString("Attr5");
            Value5 = QueryFix64("Value5");
            Attr6 = QueryString("Attr6");
            Value6 = QueryFix64("Value6");
            return base.Initialize();
        }
	}
}

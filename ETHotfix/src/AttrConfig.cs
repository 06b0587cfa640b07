/*
 * Holds one attribute row and fills its fields lazily: each getter runs Initialize, which reads
 * every column once through the Query helpers and then hands off to the base Initialize. Static
 * helpers classify attribute keys. CheckFixBattle resolves a key through
 * AttrConfigCategory.Instance, falls back to ExtAttrConfigCategory, and tests the bound attribute
 * against a fixed set. GetIcon, GetNameKey and GetNameKeyEx fold variant key names onto shared
 * base names for text and icons.
 */
using System.Collections.Generic;

namespace ETHotfix
{
	/// <summary>
	/// Each property getter calls Initialize so fields are parsed from the row on first access;
	/// Initialize returns false once it has already run.
	/// </summary>
	public class AttrConfig : ETModel.IConfig
	{
		/// <summary>
		/// Attribute bindings counted as fixed battle stats by CheckFixBattle.
		/// </summary>
		private static readonly HashSet<string> s_FixBattleAttrs = new()
		{
			"Hp",
			"Atn",
			"Def",
			"Int",
			"Res",
			"Atk",
			"Defend",
			"AtkPercent",
			"DefendPercent"
		};
		public static HashSet<string> SummonBindAttrs = new()
		{
			"Hp",
			"Atn",
			"Def",
			"Int",
			"Res",
			"AtkSpeed",
			"Crit",
			"CritResist",
			"CritDamage",
			"HitValue",
			"DodgeValue",
			"AtnReduce",
			"IntReduce",
			"Damage",
			"ToAirDamage",
			"ToLandDamage",
			"BossDamage",
			"LadderDamage",
			"Cure",
			"CureDec",
			"ShieldPercent",
			"ShieldDec",
			"DefThrough",
			"ResThrough",
			"DefendThrough",
			"ToLandDamageReduce",
			"ToAirDamageReduce",
			"BossDamageDec"
		};
        public static HashSet<string> SummonExtAttrs = new()
        {
            "Floor3TargetDamage"
        };

		protected string m_Key;
		protected bool m_IsValue;
		protected bool m_IsPlus;
		protected bool m_IsSpecial;
		protected bool m_Debuff;
		protected string m_Name;
		protected int m_Kind;
		protected UnitAttrKind m_UnitAttrKind;
		protected string m_BindAttr;
		protected bool m_IsPrint;

		public string Key
		{
			get
			{
				Initialize();
				return m_Key;
			}
			protected set
			{
				m_Key = value;
			}
		}

		public bool IsValue
		{
			get
			{
				Initialize();
				return m_IsValue;
			}
			protected set
			{
				m_IsValue = value;
			}
		}

		public bool IsPlus
		{
			get
			{
				Initialize();
				return m_IsPlus;
			}
			protected set
			{
				m_IsPlus = value;
			}
		}

		public bool IsSpecial
		{
			get
			{
				Initialize();
				return m_IsSpecial;
			}
			protected set
			{
				m_IsSpecial = value;
			}
		}

		public bool Debuff
		{
			get
			{
				Initialize();
				return m_Debuff;
			}
			protected set
			{
				m_Debuff = value;
			}
		}

		public string Name
		{
			get
			{
				Initialize();
				return m_Name;
			}
			protected set
			{
				m_Name = value;
			}
		}

		public int Kind
		{
			get
			{
				Initialize();
				return m_Kind;
			}
			protected set
			{
				m_Kind = value;
			}
		}

		public UnitAttrKind UnitAttrKind
		{
			get
			{
				Initialize();
				return m_UnitAttrKind;
			}
			protected set
			{
				m_UnitAttrKind = value;
			}
		}

		public string BindAttr
		{
			get
			{
				Initialize();
				return m_BindAttr;
			}
			protected set
			{
				m_BindAttr = value;
			}
		}

		public bool IsPrint
		{
			get
			{
				Initialize();
				return m_IsPrint;
			}
			protected set
			{
				m_IsPrint = value;
			}
		}

		/// <summary>
		/// m_HasBonus is not declared in this class, so it comes from the base config type; every
		/// attribute row sets it to false.
		/// </summary>
		public AttrConfig()
		{
			m_HasBonus = false;
		}

		public override bool Initialize()
		{
			// Once m_Initialized is set, each getter reaches only this check and returns the
			// cached fields.
			if (m_Initialized)
			{
				return false;
			}

			// These assignments go through the protected setters, which do not call Initialize, so
			// none of these steps re-enters this method while m_Initialized is still false.
			Key = QueryString("Key");
			IsValue = QueryBoolean("IsValue");
			IsPlus = QueryBoolean("IsPlus");
			IsSpecial = QueryBoolean("IsSpecial");
			Debuff = QueryBoolean("Debuff");
			Name = QueryString("Name");
			Kind = QueryInt("Kind");
			// The this. prefix marks the property as the target, while the enum type of the same
			// name is the type argument passed to QueryEnum.
			this.UnitAttrKind = QueryEnum<UnitAttrKind>("UnitAttrKind");
			BindAttr = QueryString("BindAttr");
			IsPrint = QueryBoolean("IsPrint");
			return base.Initialize();
		}
        
		/// <summary>
		/// A key not in AttrConfig is looked up as an ext attr and checked again through its
		/// KeyStr.
		/// </summary>
		public static bool CheckFixBattle(string attr)
		{
			var config = AttrConfigCategory.Instance.GetConfig(attr);
			if (config != null)
			{
				// For example, a key whose BindAttr is AtkPercent counts, but a key bound to Crit
				// does not.
				return s_FixBattleAttrs.Contains(config.BindAttr);
			}

			var ext = ExtAttrConfigCategory.Instance.GetConfig(attr);
			// The recursion ends at the first AttrConfig hit, or at a key neither category knows,
			// which yields false.
			return ext != null && CheckFixBattle(ext.KeyStr);
		}

		public static bool CheckFixBattle(int attr)
		{
			// The numeric overload looks up by id through Get and, unlike the string overload, has
			// no ext-attr fallback.
			var config = AttrConfigCategory.Instance.Get(attr);
			return config != null && s_FixBattleAttrs.Contains(config.BindAttr);
		}

		public static string GetIcon(string attr)
		{
			// These names must be caught first: GetNameKey returns them unchanged, so the default
			// path would give uattr_toairdamage rather than uattr_airdamage.
			switch (attr)
			{
				case "ToAirDamage":
					return "uattr_airdamage";
				case "ToLandDamage":
					return "uattr_landdamage";
				case "ToAirDamageReduce":
				case "ToLandDamageReduce":
					return "uattr_damagereduce";
			}
			// Other names get an icon from their name key, lowercased; for example HpPercent gives
			// uattr_hp.
			return "uattr_" + GetNameKey(attr).ToLower();
		}

		/// <summary>
		/// Maps variant names such as percent, G_ and Ext forms onto a base name for shared text
		/// and icons; unknown names pass through unchanged.
		/// </summary>
		public static string GetNameKey(string name)
		{
			var nameKey = name;
			// Percent forms of Atn and Int fold into Atk, so G_AtnPercent gives Atk, while plain
			// Atn and Int pass through unchanged.
			switch (name)
			{
				case "SlotNum":
				case "ArmyNum":
					nameKey = "Num";
					break;
				case "HpPercent":
				case "G_HpPercent":
				case "ExtHpPercent":
				case "ExtHp":
					nameKey = "Hp";
					break;
				case "AtkPercent":
				case "G_AtkPercent":
				case "ExtAtkPercent":
				case "ExtAtk":
				case "AtnPercent":
				case "G_AtnPercent":
				case "ExtAtnPercent":
				case "ExtG_AtnPercent":
				case "IntPercent":
				case "G_IntPercent":
				case "ExtIntPercent":
				case "ExtG_IntPercent":
				case "ArmyAttack":
					nameKey = "Atk";
					break;
				case "DefPercent":
				case "G_DefPercent":
				case "ExtDefPercent":
				case "ExtDef":
				// Here G_DefendPercent shares the Def text, whereas GetNameKeyEx maps it to
				// Defend.
				case "G_DefendPercent":
					nameKey = "Def";
					break;
				case "ResPercent":
				case "G_ResPercent":
				case "ExtResPercent":
				case "ExtRes":
					nameKey = "Res";
					break;
			}
			return nameKey;
		}
		
		/// <summary>
		/// 不映射物伤 法伤
		/// </summary>
		public static string GetNameKeyEx(string name)
		{
			var nameKey = name;
			switch (name)
			{
				case "SlotNum":
				case "ArmyNum":
					nameKey = "Num";
					break;
				case "HpPercent":
				case "G_HpPercent":
				case "ExtHpPercent":
				case "ExtHp":
					nameKey = "Hp";
					break;
				// Unlike GetNameKey, this method sends only the attack variants plus plain Atn and
				// Int to Atk. The AtnPercent and IntPercent forms are not listed, so they pass
				// through unchanged; for example, AtnPercent stays AtnPercent.
				case "AtkPercent":
				case "G_AtkPercent":
				case "ExtAtkPercent":
				case "ExtAtk":
				case "ArmyAttack":
				case "Atn":
				case "Int":
					nameKey = "Atk";
					break;
				case "DefPercent":
				case "G_DefPercent":
				case "ExtDefPercent":
				case "ExtDef":
					nameKey = "Def";
					break;
				case "ResPercent":
				case "G_ResPercent":
				case "ExtResPercent":
				case "ExtRes":
					nameKey = "Res";
					break;
				case "G_DefendPercent":
					nameKey = "Defend";
					break;
			}
			return nameKey;
		}
	}
}

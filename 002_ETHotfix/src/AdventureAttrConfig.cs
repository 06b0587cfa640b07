namespace ETHotfix
{
	/// <summary>
	/// One attribute an adventure level grants: Attr by Value, from Item (0 for none).
	/// </summary>
	public class AdventureAttrConfig : ETModel.IConfig
	{
		protected string m_Attr;
		protected Fix64 m_Value;
		protected int m_Item;

		public string Attr
		{
			get
			{
				Initialize();
				return m_Attr;
			}
			protected set
			{
				m_Attr = value;
			}
		}

		public Fix64 Value
		{
			get
			{
				Initialize();
				return m_Value;
			}
			protected set
			{
				m_Value = value;
			}
		}

		public int Item
		{
			get
			{
				Initialize();
				return m_Item;
			}
			protected set
			{
				m_Item = value;
			}
		}

		public AdventureAttrConfig()
		{
			m_HasBonus = false;
		}

		public override bool Initialize()
		{
			if (m_Initialized)
			{
				return false;
			}

			Attr = QueryString("Attr");
			Value = QueryFix64("Value");
			Item = QueryInt("Item");
			return base.Initialize();
		}
	}
}

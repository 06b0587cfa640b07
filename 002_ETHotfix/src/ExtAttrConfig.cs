namespace ETHotfix
{
	/// <summary>
	/// An ext attribute (Attr) and the attribute key it stands on (KeyStr).
	/// </summary>
	public class ExtAttrConfig : ETModel.IConfig
	{
		protected string m_Attr;
		protected string m_KeyStr;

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

		public string KeyStr
		{
			get
			{
				Initialize();
				return m_KeyStr;
			}
			protected set
			{
				m_KeyStr = value;
			}
		}

		public ExtAttrConfig()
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
			KeyStr = QueryString("KeyStr");
			return base.Initialize();
		}
	}
}

namespace ETHotfix
{
	/// <summary>
	/// An ext attribute (Attr) and the attribute key it stands on (KeyStr).
	/// </summary>
	public class ExtAttrConfig : ETModel.IConfig
	{
		public string Attr { get; protected set; }
		public string KeyStr { get; protected set; }

		public ExtAttrConfig()
		{
			m_HasBonus = false;
		}
	}
}

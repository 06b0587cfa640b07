namespace ETHotfix
{
	/// <summary>
	/// One attribute an adventure level grants: Attr by Value, from Item (0 for none).
	/// </summary>
	public class AdventureAttrConfig : ETModel.IConfig
	{
		public string Attr { get; protected set; }
		public Fix64 Value { get; protected set; }
		public int Item { get; protected set; }

		public AdventureAttrConfig()
		{
			m_HasBonus = false;
		}
	}
}

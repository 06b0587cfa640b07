namespace ETHotfix
{
	/// <summary>
	/// The power one point of an attribute gives, and the unit types it counts for.
	/// </summary>
	public class AttrPowerConfig : ETModel.IConfig
	{
		public string Attr { get; protected set; }
		public Fix64 Power { get; protected set; }
		public bool Armor { get; protected set; }
		public bool Army { get; protected set; }
		public bool Turret { get; protected set; }
		public bool Hero { get; protected set; }

		public AttrPowerConfig()
		{
			m_HasBonus = false;
		}
	}
}

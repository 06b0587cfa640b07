namespace ETHotfix
{
	/// <summary>
	/// The kinds of units; Hero and Guard are heroes, Single is a lone army unit.
	/// </summary>
	public enum UnitType
	{
		None = 0,
		Hero = 1,
		Guard = 2,
		Army = 3,
		Single = 4,
		Armor = 5,
		Turret = 6
	}

	public static class UnitTypeHelper
	{
		public static bool IsHero(this UnitType self)
		{
			return self == UnitType.Hero || self == UnitType.Guard;
		}
	}
}

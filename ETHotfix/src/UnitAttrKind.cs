namespace ETHotfix
{
	/// <summary>
	/// The group an attribute is listed under on a unit (AttrConfig.UnitAttrKind).
	/// </summary>
	public enum UnitAttrKind
	{
		None = 0,
		Base = 1,
		Advanced = 2
	}
}

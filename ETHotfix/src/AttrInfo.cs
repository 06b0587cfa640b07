namespace ETHotfix
{
	/// <summary>
	/// An attribute and its value; Item is the item it came from (0 for none).
	/// </summary>
	public class AttrInfo
	{
		public string Attr;
		public Fix64 Value;
		public int Item;

		/// <summary>
		/// A fixed battle stat (AttrConfig.CheckFixBattle), read when asked so the attribute tables
		/// may load after this one is built.
		/// </summary>
		public bool IsBattle => AttrConfig.CheckFixBattle(Attr);

		public static AttrInfo New(string attr, Fix64 value, int item)
		{
			var info = new AttrInfo();
			info.Attr = attr;
			info.Value = value;
			info.Item = item;
			return info;
		}

		public AttrInfo Clone()
		{
			return (AttrInfo)MemberwiseClone();
		}

		public override string ToString()
		{
			return $"{Attr}={Value}";
		}
	}
}

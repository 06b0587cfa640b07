namespace ETHotfix
{
	/// <summary>
	/// Resolves ext attributes through ExtAttrConfig. Created when the config tables are loaded.
	/// </summary>
	public class GlobalAttrHelper
	{
		public static GlobalAttrHelper Instance;

		/// <summary>
		/// The key an ext attribute stands on, or null when the key is not an ext attribute.
		/// </summary>
		public string GetExtKey(string key)
		{
			return ExtAttrConfigCategory.Instance.GetConfig(key)?.KeyStr;
		}

		/// <summary>
		/// The AttrConfig an ext attribute ends on, following its ext keys; null when there is none.
		/// </summary>
		public AttrConfig GetExtConfig(string key)
		{
			var ext = GetExtKey(key);
			return string.IsNullOrEmpty(ext) ? null : AttrConfigCategory.Instance.GetFinalConfig(ext);
		}
	}
}

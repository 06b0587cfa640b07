/*
 * Indexes the extra attribute table by its Attr text after loading. GetConfig then finds a row by
 * attribute name, or returns null when there is none.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	[Config]
	public class ExtAttrConfigCategory : ACategory<ExtAttrConfig>
	{
		private Dictionary<string, ExtAttrConfig> m_Configs;
		public static ExtAttrConfigCategory Instance;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			m_Configs = new Dictionary<string, ExtAttrConfig>();
			dict.Foreach((key, value) =>
			{
				// TryAdd keeps the first row seen for an Attr and silently drops any later rows
				// with the same Attr.
				m_Configs.TryAdd(value.Attr, value);
			});
		}

		public ExtAttrConfig GetConfig(string attr)
		{
			return m_Configs.GetValueOrDefault(attr);
		}

		public override Type ConfigType => typeof(ExtAttrConfig);
		public override string ConfigFile => "ExtAttrConfig";
		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}

/*
 * Registers the adventure attribute table, read from AdventureAttrConfig, and publishes the loaded
 * category as Instance once EndInit has run.
 */
using System;
using ETModel;

namespace ETHotfix
{
	[Config]
	public class AdventureAttrConfigCategory : ACategory<AdventureAttrConfig>
	{
		public static AdventureAttrConfigCategory Instance;

		public override Type ConfigType => typeof(AdventureAttrConfig);
		public override string ConfigFile => "AdventureAttrConfig";
		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}

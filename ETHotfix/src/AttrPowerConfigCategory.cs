/*
 * Splits attribute power rows into four lists by the row's Armor, Army, Turret and Hero flags, so
 * one row may land in several lists. It also keeps a flat attribute-to-power map. GetAttrs maps a
 * unit type onto one of those lists, and GetAttrPower reads the map.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	[Config]
	public class AttrPowerConfigCategory: ACategory<AttrPowerConfig>
	{
		private Dictionary<string, Fix64> m_AttrPowers;
		private Dictionary<UnitType, List<(string,Fix64)>> m_Attrs;
		public static AttrPowerConfigCategory Instance;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			m_Attrs = new Dictionary<UnitType, List<(string, Fix64)>>()
			{
				{UnitType.Armor, new List<(string, Fix64)>()},
				{UnitType.Army, new List<(string, Fix64)>()},
				{UnitType.Turret, new List<(string, Fix64)>()},
				{UnitType.Hero, new List<(string, Fix64)>()}
			};
			m_AttrPowers = new Dictionary<string, Fix64>();
			dict.Foreach(key =>
			{
				var item = dict[key];
				if (item.Armor)
				{
					m_Attrs[UnitType.Armor].Add((item.Attr, item.Power));
				}

				if (item.Army)
				{
					m_Attrs[UnitType.Army].Add((item.Attr, item.Power));
				}

				if (item.Turret)
				{
					m_Attrs[UnitType.Turret].Add((item.Attr, item.Power));
				}

				if (item.Hero)
				{
					m_Attrs[UnitType.Hero].Add((item.Attr, item.Power));
				}

				// A later row with the same Attr overwrites the power here, while the lists keep
				// both entries.
				m_AttrPowers[item.Attr] = item.Power;
			});
		}

		/// <summary>
		/// Returns the shared cached list itself. Every hero type uses the Hero list and Single
		/// uses the Army list. Other unit types get null.
		/// </summary>
		public List<(string, Fix64)> GetAttrs(UnitType unitType)
		{
			if (unitType.IsHero())
			{
				return m_Attrs[UnitType.Hero];
			}
			if (unitType == UnitType.Armor)
			{
				return m_Attrs[UnitType.Armor];
			}
			if (unitType == UnitType.Turret)
			{
				return m_Attrs[UnitType.Turret];
			}
			if (unitType == UnitType.Army || unitType == UnitType.Single)
			{
				return m_Attrs[UnitType.Army];
			}
			return null;
		}

		public Fix64 GetAttrPower(string attr)
		{
			if (m_AttrPowers.TryGetValue(attr, out var power))
			{
				return power;
			}
			// Attributes without a row contribute 0 power.
			return 0;
		}

		public override Type ConfigType => typeof(AttrPowerConfig);
		public override string ConfigFile => "Attr/AttrPowerConfig";
		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}

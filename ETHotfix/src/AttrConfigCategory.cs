/*
 * Indexes attribute configs by Key and by UnitAttrKind once the table is loaded. A key missing
 * from the table is resolved through GlobalAttrHelper's extension key or config. The
 * value-or-percent checks and GetAttrValue's formatting depend on the IsValue flag of the config
 * found. EndInit publishes the loaded category as the static Instance, which GetAttrValue reads.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	[Config]
	public class AttrConfigCategory : ACategory<AttrConfig>
	{
		public const string GKey = "G_";
		public const string ExtGKey = "ExtG_";
		private Dictionary<string, AttrConfig> m_Configs;
		private Dictionary<UnitAttrKind, List<AttrConfig>> m_KindConfigs;
		public static AttrConfigCategory Instance;
		protected override void OnInitialized()
		{
			base.OnInitialized();
			m_Configs = new Dictionary<string, AttrConfig>();
			m_KindConfigs = new Dictionary<UnitAttrKind, List<AttrConfig>>();
			dict.Foreach((key, value) =>
			{
				// TryAdd keeps the first row for a repeated Key, while the kind lists below still
				// receive every row.
				m_Configs.TryAdd(value.Key, value);
				if (!m_KindConfigs.ContainsKey(value.UnitAttrKind))
				{
					m_KindConfigs.Add(value.UnitAttrKind, new List<AttrConfig>());
				}
				m_KindConfigs[value.UnitAttrKind].Add(value);
			});
		}

		public AttrConfig GetConfig(string key)
		{
			return m_Configs.GetValueOrDefault(key);
		}

		/// <summary>
		/// The bool is true only when the config was reached through an extension key rather than
		/// found directly.
		/// </summary>
		public (AttrConfig, bool) GetFullConfig(string key)
		{
			if (m_Configs.TryGetValue(key, out var config))
			{
				return (config, false);
			}

			var ext = GlobalAttrHelper.Instance?.GetExtKey(key);
			if (!string.IsNullOrEmpty(ext))
			{
				return (GetFinalConfig(ext), true);
			}

			return (null, false);
		}
		
		/// <summary>
		/// Follows extension keys one hop at a time until a key exists in the table, and returns
		/// null when a step yields a null or empty key.
		/// </summary>
		public AttrConfig GetFinalConfig(string key)
		{
			if (m_Configs.TryGetValue(key, out var config))
			{
				return config;
			}

			var ext = GlobalAttrHelper.Instance?.GetExtKey(key);
			if (!string.IsNullOrEmpty(ext))
			{
				return GetFinalConfig(ext);
			}

			return null;
		}

		public Dictionary<string, AttrConfig> GetConfigs()
		{
			// Returns the internal dictionary itself, not a copy.
			return m_Configs;
		}

		public List<AttrConfig> GetConfigsByKind(UnitAttrKind kind)
		{
			if (m_KindConfigs.TryGetValue(kind, out var configs))
			{
				return configs;
			}

			// A kind with no rows gives null, not an empty list.
			return null;
		}

		public bool GetIsValue(string key)
		{
			bool isValue = false;
			var config = GetConfig(key);
			if (config != null)
			{
				isValue = config.IsValue;
			}
			else
			{
				// Keys missing from the table fall back to GlobalAttrHelper's extension config,
				// and keys unknown to both count as not-a-value.
				config = GlobalAttrHelper.Instance.GetExtConfig(key);
				if (config != null)
				{
					isValue = config.IsValue;
				}
			}

			return isValue;
		}

		public bool GetIsPercent(string key)
		{
			// SummonStrengthen is always treated as a percent. Every other key is a percent unless
			// flagged IsValue, unknown keys included.
			if (key == "SummonStrengthen")
			{
				return true;
			}

			return !GetIsValue(key);
		}

		public string GetAttrValue(string type, Fix64 value)
		{
			if (string.IsNullOrEmpty(type))
			{
				return value.ToString();
			}

			// Value attributes print as whole numbers through int_value, while percent and unknown
			// ones use Fix64's own ToString.
			var config = Instance.GetFinalConfig(type);
			if (config != null && config.IsValue)
			{
				return $"{value.int_value}";
			}

			return value.ToString();
		}

		public override Type ConfigType => typeof(AttrConfig);
		public override string ConfigFile => "AttrConfig";
		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}

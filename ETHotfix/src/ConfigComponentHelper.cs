using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ETModel;

namespace ETHotfix
{
    public static class ConfigComponentHelper
    {
        /// <summary>
        /// Loads every [Config] category whose app mask fits this app, from Config/&lt;ConfigFile&gt;.txt.
        /// A category whose EndInit needs a table not loaded yet is retried after the others, so
        /// dependencies come first. Loading again replaces every table.
        /// </summary>
        public static void Load(ConfigComponent self)
        {
            var pending = new List<ACategory>();
            foreach (Type type in EventSystem.Instance.Assemblies.SelectMany(a => a.GetTypes()).OrderBy(t => t.Name, StringComparer.Ordinal))
            {
                ConfigAttribute attribute = type.GetCustomAttribute<ConfigAttribute>();
                if (type.IsAbstract || attribute == null || (attribute.Type != AppType.None && (attribute.Type & App.AppType) == 0))
                {
                    continue;
                }
                var category = (ACategory)Activator.CreateInstance(type);
                category.BeginInit();
                pending.Add(category);
            }

            var loaded = new Dictionary<Type, ACategory>();
            while (pending.Count > 0)
            {
                var failed = new List<(ACategory, Exception)>();
                foreach (ACategory category in pending)
                {
                    try
                    {
                        category.EndInit();
                        loaded[category.ConfigType] = category;
                    }
                    catch (Exception e)
                    {
                        // Read again, so the retry starts from rows no failed attempt touched.
                        category.BeginInit();
                        failed.Add((category, e));
                    }
                }
                if (failed.Count == pending.Count)
                {
                    throw new InvalidOperationException($"config {failed[0].Item1.ConfigFile} failed to load", failed[0].Item2);
                }
                pending = failed.Select(f => f.Item1).ToList();
            }

            self.AllConfigs = loaded;
            GlobalAttrHelper.Instance = new GlobalAttrHelper();
            Log.Info($"loaded {loaded.Count} config tables: {string.Join(", ", loaded.Values.Select(c => c.ConfigFile).OrderBy(n => n))}");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// At login a role gets a theme for each ThemesConfig row open at the game clock, of the Theme
    /// class that names the row's theme type ([ThemeType]); themes that ended are dropped.
    /// </summary>
    [AsyncEvent]
    public class EnterWorld_Theme : AAsyncEvent<AsyncEvent.EnterWorld>
    {
        protected override async ETTask Run(AsyncEvent.EnterWorld arg)
        {
            ThemeTypeAttribute.Refresh(arg.Role);
            await ETTask.CompletedTask;
        }
    }

    /// <summary>
    /// The theme types (ThemesConfig.ThemeId) a Theme class is made for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ThemeTypeAttribute : Attribute
    {
        public readonly int[] Types;

        private static Dictionary<int, Type> s_Classes;

        public ThemeTypeAttribute(params int[] types)
        {
            this.Types = types;
        }

        public static Type GetClass(int themeType)
        {
            if (s_Classes == null)
            {
                s_Classes = new Dictionary<int, Type>();
                foreach (Assembly assembly in EventSystem.Instance.Assemblies)
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        foreach (int id in type.GetCustomAttribute<ThemeTypeAttribute>()?.Types ?? Array.Empty<int>())
                        {
                            s_Classes[id] = type;
                        }
                    }
                }
            }
            return s_Classes.TryGetValue(themeType, out Type theme) ? theme : typeof(Theme);
        }

        public static void Refresh(Role role)
        {
            long now = DateMgr.Game.Now;
            foreach (Theme theme in new List<Theme>(role.Themes.Values))
            {
                if (theme.IsExpired())
                {
                    role.Themes.Remove(theme.ID);
                }
            }
            foreach (ThemesConfig config in ThemesConfigCategory.Instance.Values)
            {
                if (!config.IsOpen(now) || role.Themes.ContainsKey(config.Id))
                {
                    continue;
                }
                var theme = (Theme)Activator.CreateInstance(GetClass(config.ThemeId));
                theme.ID = config.Id;
                theme.StartTime = config.GetStartTime();
                theme.EndTime = config.GetEndTime();
                role.Themes.Add(theme.ID, theme);
            }
        }
    }
}

using System;

namespace ETModel
{
    /// <summary>
    /// Marks a config category. The mask names the apps (AppType bits) that load it; none means
    /// every app.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigAttribute : Attribute
    {
        public AppType Type { get; }

        public ConfigAttribute()
        {
        }

        public ConfigAttribute(int type)
        {
            this.Type = (AppType)type;
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// The themes that share a GroupId.
    /// </summary>
    public class ThemesGroup
    {
        public readonly int GroupId;

        public ThemesGroup(int groupId)
        {
            this.GroupId = groupId;
        }

        /// <summary>
        /// The group's theme of the theme type, or null (always for group 0).
        /// </summary>
        public ThemesConfig GetConfigByType(int themeType)
        {
            if (this.GroupId == 0)
            {
                return null;
            }
            foreach (ThemesConfig config in ThemesConfigCategory.Instance.Values)
            {
                if (config.GroupId == this.GroupId && config.ThemeId == themeType)
                {
                    return config;
                }
            }
            return null;
        }
    }
}

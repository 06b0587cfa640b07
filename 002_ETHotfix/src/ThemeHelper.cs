namespace ETHotfix
{
    public static class ThemeHelper
    {
        /// <summary>
        /// The theme's row in ThemesConfig, or null when its id has none.
        /// </summary>
        public static ThemesConfig GetConfig(this ETModel.Theme theme)
        {
            return ThemesConfigCategory.Instance.Get(theme.ID);
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// A row of a present theme: slot No (drawn by Weight from the MinDraw-th draw, rewarding its
    /// Group), which is also the cost of the No-th draw (DrawNum of DrawItem).
    /// </summary>
    public class ThemePresentConfig : ThemeConfig, IThemePresentConfig, IThemePresentDrawConfig
    {
        public int MinDraw { get; protected set; }
        public int DrawItem { get; protected set; }
        public int DrawNum { get; protected set; }
    }
}

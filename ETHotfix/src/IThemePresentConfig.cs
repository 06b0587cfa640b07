namespace ETHotfix
{
    /// <summary>
    /// A slot of a present theme: drawn by Weight from the MinDraw-th draw on; it gives its reward
    /// group's reward unless the role chose another group for it.
    /// </summary>
    public interface IThemePresentConfig
    {
        int No { get; }
        int MinDraw { get; }
        int Weight { get; }
        int Group { get; }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// What the n-th draw of a present theme costs: DrawNum of DrawItem.
    /// </summary>
    public interface IThemePresentDrawConfig
    {
        int DrawItem { get; }
        int DrawNum { get; }
    }
}

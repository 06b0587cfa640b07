namespace ETModel
{
    /// <summary>
    /// A collection-book theme: its rows are the chapters whose battles the map opens.
    /// </summary>
    public class ThemeDisplay : Theme
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A rank theme: ProgValue counts the likes the role gave on its board.
    /// </summary>
    public class ThemeRank : Theme
    {
    }
}

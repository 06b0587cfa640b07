namespace ETModel
{
    /// <summary>
    /// A spring exchange theme: its row 1 exchanges cost items for a reward once.
    /// </summary>
    public class SpringExchange : Theme
    {
    }
}

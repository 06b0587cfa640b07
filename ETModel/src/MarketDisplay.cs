namespace ETModel
{
    /// <summary>
    /// A market assignment theme: an assignment whose seats are market stalls.
    /// </summary>
    public class MarketDisplay : ThemeAssign
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A role's anniversary game theme.
    /// </summary>
    public class AnniversaryGame : Theme
    {
    }
}

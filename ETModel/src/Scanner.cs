namespace ETModel
{
    /// <summary>
    /// The periodic scan of an analytics or push component; the components only hold it.
    /// </summary>
    public class Scanner
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A yummy (kitchen) assignment theme: an assignment whose seats are cooks.
    /// </summary>
    public class YummyDisplay : ThemeAssign
    {
    }
}

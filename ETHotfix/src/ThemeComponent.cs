using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The themes (activities) of the server: the handle of the client's theme commands
    /// (ThemeComponentSystem).
    /// </summary>
    public class ThemeComponent : SingleComponent<ThemeComponent>
    {
    }
}

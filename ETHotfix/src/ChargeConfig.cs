using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The texts of the mail a charge sends (ServerResources: Mail_ChargeTitle, and
    /// Mail_ChargeContent with {0} the order and {1} the role's name).
    /// </summary>
    public static class ChargeConfig
    {
        public static string GetMailTitle()
        {
            return ServerResources.Get("Mail_ChargeTitle");
        }

        public static string GetMailContent(string order, string name)
        {
            return string.Format(ServerResources.Get("Mail_ChargeContent"), order, name);
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The Hive analytics and chat services.
    /// </summary>
    public static class HA
    {
        /// <summary>
        /// Sets up the clients of the two Hive chat services (CLCS and CADS) that the settings
        /// name (HiveChat).
        /// </summary>
        public static void InitializeChatApis(HiveDataComponent self)
        {
            ChatApiConfig clcs = App.Config.HiveChat[0];
            ChatApiConfig cads = App.Config.HiveChat[1];
            self.ClcsApi = new HiveChatApi(clcs.Url, clcs.AppId, clcs.AppSecret);
            self.CadsApi = new HiveChatApi(cads.Url, cads.AppId, cads.AppSecret);
        }
    }
}

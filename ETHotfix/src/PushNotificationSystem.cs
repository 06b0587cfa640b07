using ETModel;

namespace ETHotfix
{
    public static class PushNotificationSystem
    {
        /// <summary>
        /// Sends a notification to the device of the registration token.
        /// </summary>
        public static void PushNotification(this PushNotificationComponent self, string token, string title, string content)
        {
            self.PN.Push(token, title, content);
        }
    }
}

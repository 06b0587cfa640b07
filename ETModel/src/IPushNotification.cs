using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Sends a notification to players' devices, each known by its registration token.
    /// </summary>
    public interface IPushNotification
    {
        void Push(List<string> targets, string title, string content);

        void Push(string target, string title, string content);
    }
}

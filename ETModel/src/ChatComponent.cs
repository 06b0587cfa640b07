using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The recent chat of this server, in memory, by channel.
    /// </summary>
    public class ChatComponent : SingleComponent<ChatComponent>
    {
        public Dictionary<int, List<ChatMessage>> Channels = new Dictionary<int, List<ChatMessage>>();
    }
}

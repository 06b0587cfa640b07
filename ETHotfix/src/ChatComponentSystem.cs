using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The chat kept in memory: each channel holds its newest MaxMessages messages.
    /// </summary>
    public static class ChatComponentSystem
    {
        public const int MaxMessages = 100;

        public static void Add(this ChatComponent self, int channel, int type, string guid, string content)
        {
            if (!self.Channels.TryGetValue(channel, out List<ChatMessage> messages))
            {
                messages = new List<ChatMessage>();
                self.Channels.Add(channel, messages);
            }
            if (messages.Count >= MaxMessages)
            {
                messages.RemoveAt(0);
            }
            messages.Add(new ChatMessage { Channel = channel, Type = type, Guid = guid, Content = content, Time = DateMgr.Game.Now });
        }

        /// <summary>
        /// Clears every channel.
        /// </summary>
        public static void Clear(this ChatComponent self)
        {
            self.Channels.Clear();
        }

        public static void Clear(this ChatComponent self, int channel)
        {
            self.Channels.Remove(channel);
        }

        /// <summary>
        /// Clears the messages of one type in the channel.
        /// </summary>
        public static void Clear(this ChatComponent self, int channel, int type)
        {
            if (self.Channels.TryGetValue(channel, out List<ChatMessage> messages))
            {
                messages.RemoveAll(m => m.Type == type);
            }
        }

        /// <summary>
        /// Removes what the role said, in every channel.
        /// </summary>
        public static void Remove(this ChatComponent self, string guid)
        {
            foreach (List<ChatMessage> messages in self.Channels.Values)
            {
                messages.RemoveAll(m => m.Guid == guid);
            }
        }
    }
}

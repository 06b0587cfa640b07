using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The bullet chats (short messages that float over a screen) by their type.
    /// </summary>
    public class BulletChatComponent : SingleComponent<BulletChatComponent>
    {
        public readonly Dictionary<int, List<DData>> Chats = new Dictionary<int, List<DData>>();
    }
}

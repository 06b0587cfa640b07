using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The red packets sent on this server, by their unique id, each with its shares grabbed.
    /// </summary>
    public class RedPacketComponent : SingleComponent<RedPacketComponent>
    {
        public readonly Dictionary<string, DData> Packets = new Dictionary<string, DData>();
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// The legions of this server, kept in Redis (COMMON, the hash RedisKey: guid to legion), and
    /// the replicas it holds of legions it reads.
    /// </summary>
    public class LegionComponent : SingleComponent<LegionComponent>
    {
        public const string RedisKey = "legions";

        public Dictionary<string, Legion> Legions = new Dictionary<string, Legion>();
        public Dictionary<string, LegionReplica> Replicas = new Dictionary<string, LegionReplica>();

        /// <summary>
        /// The legion of the zone's servers (which share Redis), loaded when it is not yet; null when
        /// there is none of that guid.
        /// </summary>
        public async ETTask<Legion> GetZoneLegionAsync(string guid)
        {
            if (this.Legions.TryGetValue(guid, out Legion legion))
            {
                return legion;
            }
            string json = await Redis.COMMON.HashGetAsync(RedisKey, guid);
            if (json == null)
            {
                return null;
            }
            legion = JsonConvert.DeserializeObject<Legion>(json);
            this.Legions[guid] = legion;
            return legion;
        }
    }
}

using System.Collections.Generic;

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
    }
}

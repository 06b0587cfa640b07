using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// The legions this server has loaded, by guid; a legion not loaded is read from Redis
    /// (COMMON, "&lt;guid&gt;:Legion"), where the zone keeps the legions of its servers.
    /// </summary>
    public class LegionComponent : SingleComponent<LegionComponent>
    {
        public readonly Dictionary<string, Legion> Legions = new Dictionary<string, Legion>();

        /// <summary>
        /// The legion, or null when there is none of that guid.
        /// </summary>
        public async ETTask<Legion> GetZoneLegionAsync(string guid)
        {
            if (this.Legions.TryGetValue(guid, out Legion legion))
            {
                return legion;
            }
            string json = await Redis.COMMON.GetAsync(RedisConst.GenerateKey(guid, "Legion"));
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

using System;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A gameplay's data shared by the server (a ladder...), kept in Redis under the dist and the
    /// type's name.
    /// </summary>
    public abstract class GameplayDomain
    {
        private static string Key(Type type)
        {
            return RedisConst.GenerateKey($"domain{App.DistId}", type.Name);
        }

        /// <summary>
        /// The domain as stored, or a new one.
        /// </summary>
        public static async ETTask<T> Create<T>() where T : GameplayDomain, new()
        {
            string json = await Redis.COMMON.GetAsync(Key(typeof(T)));
            return json == null ? new T() : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Writes the domain as it is now; writes reach Redis in the order made.
        /// </summary>
        public void Save()
        {
            Redis.COMMON.SetAsync(Key(this.GetType()), JsonConvert.SerializeObject(this)).Coroutine();
        }
    }
}

using System;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace ETModel
{
    /// <summary>
    /// One Redis database; each call resumes on the main thread.
    /// </summary>
    public class RedisDB
    {
        private readonly IDatabase db;

        public RedisDB(IDatabase db)
        {
            this.db = db;
        }

        public ETTask<string> GetAsync(string key)
        {
            return Resume(this.db.StringGetAsync(key), value => (string)value);
        }

        public ETTask<bool> SetAsync(string key, string value)
        {
            return Resume(this.db.StringSetAsync(key, value), ok => ok);
        }

        public ETTask<bool> RemoveKeyAsync(string key)
        {
            return Resume(this.db.KeyDeleteAsync(key), ok => ok);
        }

        private static ETTask<R> Resume<T, R>(Task<T> task, Func<T, R> convert)
        {
            var tcs = ETTask<R>.Create();
            task.ContinueWith(t => MainThreadSynchronizationContext.Instance.Post(() =>
            {
                if (t.IsFaulted)
                {
                    tcs.SetException(t.Exception.InnerException);
                }
                else
                {
                    tcs.SetResult(convert(t.Result));
                }
            }));
            return tcs;
        }
    }
}

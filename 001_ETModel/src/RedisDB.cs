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

        /// <summary>
        /// Deletes a key at once (blocking); true when it was there.
        /// </summary>
        public bool RemoveKey(string key)
        {
            return this.db.KeyDelete(key);
        }

        /// <summary>
        /// Adds to a counter at once (blocking) and gives its new value.
        /// </summary>
        public long Increment(string key, long by)
        {
            return this.db.StringIncrement(key, by);
        }

        public ETTask<bool> HashSetAsync(string key, string field, string value)
        {
            return Resume(this.db.HashSetAsync(key, field, value), added => added);
        }

        public ETTask<string> HashGetAsync(string key, string field)
        {
            return Resume(this.db.HashGetAsync(key, field), value => (string)value);
        }

        public ETTask<bool> HashDeleteAsync(string key, string field)
        {
            return Resume(this.db.HashDeleteAsync(key, field), ok => ok);
        }

        public ETTask<string[]> HashKeysAsync(string key)
        {
            return Resume(this.db.HashKeysAsync(key), keys => Array.ConvertAll(keys, k => (string)k));
        }

        public ETTask<long> HashLengthAsync(string key)
        {
            return Resume(this.db.HashLengthAsync(key), n => n);
        }

        /// <summary>
        /// A hash as a DData of its fields' texts (empty when there is no such hash).
        /// </summary>
        public ETTask<DData> LoadDDataAsync(string key)
        {
            return Resume(this.db.HashGetAllAsync(key), entries =>
            {
                var data = new DData(entries.Length);
                foreach (HashEntry entry in entries)
                {
                    data[entry.Name] = (string)entry.Value;
                }
                return data;
            });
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

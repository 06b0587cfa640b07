using System;
using System.Collections.Generic;
using System.Linq;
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
        /// Adds one to the number at the key (0 when missing); the new number.
        /// </summary>
        public ETTask<long> IncrementAsync(string key)
        {
            return Resume(this.db.StringIncrementAsync(key), n => n);
        }

        public ETTask<bool> HashSetAsync(string key, string field, string value)
        {
            return Resume(this.db.HashSetAsync(key, field, value), ok => ok);
        }

        public ETTask<Dictionary<string, string>> HashGetAllAsync(string key)
        {
            return Resume(this.db.HashGetAllAsync(key), entries => entries.ToDictionary(e => (string)e.Name, e => (string)e.Value));
        }

        /// <summary>
        /// Removes fields of the hash; how many there were.
        /// </summary>
        public ETTask<long> HashDeleteAsync(string key, string[] fields)
        {
            return Resume(this.db.HashDeleteAsync(key, fields.Select(f => (RedisValue)f).ToArray()), n => n);
        }

        /// <summary>
        /// Puts a value at the head of the list and keeps only its first count values.
        /// </summary>
        public async ETTask ListPushAsync(string key, string value, int count)
        {
            await Resume(this.db.ListLeftPushAsync(key, value), n => n);
            await Resume(this.db.ListTrimAsync(key, 0, count - 1).ContinueWith(t => t.Exception == null ? true : throw t.Exception.InnerException), ok => ok);
        }

        public ETTask<string[]> ListRangeAsync(string key)
        {
            return Resume(this.db.ListRangeAsync(key), values => values.Select(v => (string)v).ToArray());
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

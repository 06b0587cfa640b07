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
            return Executor.Resume(this.db.StringGetAsync(key), value => (string)value);
        }

        public ETTask<bool> SetAsync(string key, string value)
        {
            return Executor.Resume(this.db.StringSetAsync(key, value), ok => ok);
        }

        public ETTask<bool> RemoveKeyAsync(string key)
        {
            return Executor.Resume(this.db.KeyDeleteAsync(key), ok => ok);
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

        /// <summary>
        /// Adds one to the number at the key (0 when missing); the new number.
        /// </summary>
        public ETTask<long> IncrementAsync(string key)
        {
            return Executor.Resume(this.db.StringIncrementAsync(key), n => n);
        }

        public ETTask<bool> HashSetAsync(string key, string field, string value)
        {
            return Executor.Resume(this.db.HashSetAsync(key, field, value), added => added);
        }

        /// <summary>
        /// One field of a hash, null when it has none.
        /// </summary>
        public ETTask<string> HashGetAsync(string key, string field)
        {
            return Executor.Resume(this.db.HashGetAsync(key, field), value => (string)value);
        }

        public ETTask<bool> HashDeleteAsync(string key, string field)
        {
            return Executor.Resume(this.db.HashDeleteAsync(key, field), ok => ok);
        }

        public ETTask<string[]> HashKeysAsync(string key)
        {
            return Executor.Resume(this.db.HashKeysAsync(key), keys => Array.ConvertAll(keys, k => (string)k));
        }

        public ETTask<long> HashLengthAsync(string key)
        {
            return Executor.Resume(this.db.HashLengthAsync(key), n => n);
        }

        /// <summary>
        /// A hash read as data: each field's value as the JSON it was saved as; an empty hash (or
        /// none) gives an empty DData.
        /// </summary>
        public ETTask<DData> LoadDDataAsync(string key)
        {
            return Executor.Resume(this.db.HashGetAllAsync(key), entries =>
            {
                var data = new DData();
                foreach (HashEntry entry in entries)
                {
                    data[entry.Name] = Serializer.JsonText.Deserialize<object>(entry.Value);
                }
                return data;
            });
        }

        /// <summary>
        /// Writes each entry of the data as a field of the hash, its value as JSON.
        /// </summary>
        public ETTask<bool> SaveDDataAsync(string key, DData data)
        {
            var entries = new List<HashEntry>();
            foreach (KeyValuePair<string, object> pair in data)
            {
                entries.Add(new HashEntry(pair.Key, Serializer.JsonText.Serialize(pair.Value)));
            }
            if (entries.Count == 0)
            {
                return ETTask<bool>.FromResult(true);
            }
            return Executor.Resume(this.db.HashSetAsync(key, entries.ToArray()).ContinueWith(t => t.IsFaulted ? throw t.Exception.InnerException : true), ok => ok);

        }

        public ETTask<Dictionary<string, string>> HashGetAllAsync(string key)
        {
            return Executor.Resume(this.db.HashGetAllAsync(key), entries => entries.ToDictionary(e => (string)e.Name, e => (string)e.Value));
        }

        /// <summary>
        /// Removes fields of the hash; how many there were.
        /// </summary>
        public ETTask<long> HashDeleteAsync(string key, string[] fields)
        {
            return Executor.Resume(this.db.HashDeleteAsync(key, fields.Select(f => (RedisValue)f).ToArray()), n => n);
        }

        /// <summary>
        /// Puts a value at the head of the list and keeps only its first count values.
        /// </summary>
        public async ETTask ListPushAsync(string key, string value, int count)
        {
            await Executor.Resume(this.db.ListLeftPushAsync(key, value), n => n);
            await Executor.Resume(this.db.ListTrimAsync(key, 0, count - 1).ContinueWith(t => t.Exception == null ? true : throw t.Exception.InnerException), ok => ok);
        }

        public ETTask<string[]> ListRangeAsync(string key)
        {
            return Executor.Resume(this.db.ListRangeAsync(key), values => values.Select(v => (string)v).ToArray());
        }
    }
}

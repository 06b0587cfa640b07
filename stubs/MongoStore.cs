// Stand-in for the MongoDB server that keeps the battle logs (no MongoDB server can be had here):
// named collections of documents, kept in memory, that take inserts and delete from what they
// hold.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public class MongoStore
    {
        public static readonly MongoStore Instance = new MongoStore();

        private readonly Dictionary<string, MongoCollection> collections = new Dictionary<string, MongoCollection>();

        public MongoCollection GetCollection(string name)
        {
            lock (this.collections)
            {
                if (!this.collections.TryGetValue(name, out MongoCollection collection))
                {
                    collection = new MongoCollection();
                    this.collections.Add(name, collection);
                }
                return collection;
            }
        }
    }

    public class MongoCollection
    {
        private readonly List<Dictionary<string, object>> documents = new List<Dictionary<string, object>>();

        public void InsertOne(Dictionary<string, object> document)
        {
            lock (this.documents)
            {
                this.documents.Add(new Dictionary<string, object>(document));
            }
        }

        /// <summary>
        /// Deletes the documents the filter takes (all when null); how many were deleted.
        /// </summary>
        public long DeleteMany(Func<Dictionary<string, object>, bool> filter = null)
        {
            lock (this.documents)
            {
                return this.documents.RemoveAll(d => filter == null || filter(d));
            }
        }
    }
}

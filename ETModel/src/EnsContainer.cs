using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A role's things of one kind by their slot index.
    /// </summary>
    public class EnsContainer<T> where T : Ens
    {
        public Dictionary<int, T> Items = new Dictionary<int, T>();
        public int LastIndex;

        /// <summary>
        /// A copy of the things held, so they can be changed while it is walked.
        /// </summary>
        [JsonIgnore]
        public ICollection<object> Values => new List<object>(this.Items.Values);

        public T Get(long iid)
        {
            return this.Find(e => e.IID == iid);
        }

        /// <summary>
        /// The thing of a uid (RadixHelper) typed by hand; null for one that is not a uid.
        /// </summary>
        public T Get(string uid)
        {
            return uid != null && uid.IsUID() ? this.Get(uid.UID()) : null;
        }

        public T Find(Predicate<T> match)
        {
            foreach (T ens in this.Items.Values)
            {
                if (match(ens))
                {
                    return ens;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the thing in the next slot, with a new instance id when it has none.
        /// </summary>
        public T Add(T ens)
        {
            ens.Index = ++this.LastIndex;
            if (ens.IID == 0)
            {
                ens.IID = IdGenerater.GenerateId();
            }
            this.Items[ens.Index] = ens;
            return ens;
        }

        public void Remove(int index)
        {
            this.Items.Remove(index);
        }
    }
}

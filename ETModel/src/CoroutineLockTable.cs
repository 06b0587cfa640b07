using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// The queues of one kind of coroutine lock, by key.
    /// </summary>
    public class CoroutineLockTable : Dictionary<long, CoroutineLockQueue>
    {
        public readonly CoroutineLockType Type;

        public CoroutineLockTable(CoroutineLockType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// The operations holding or waiting for a lock of this kind.
        /// </summary>
        public int Total => this.Values.Sum(q => q.Count);
    }
}

namespace ETModel
{
    /// <summary>
    /// Coroutine locks: operations on the same key of a kind (a role's load, an account's login,
    /// a player's actions) run one after another, each awaiting the one before.
    /// </summary>
    public class CoroutineLockComponent : SingleEntity<CoroutineLockComponent>
    {
        private readonly CoroutineLockTable[] tables = new CoroutineLockTable[(int)CoroutineLockType.Max];

        public CoroutineLockComponent()
        {
            for (int i = 0; i < this.tables.Length; i++)
            {
                this.tables[i] = new CoroutineLockTable((CoroutineLockType)i);
            }
        }

        public CoroutineLockTable Get(CoroutineLockType type)
        {
            return this.tables[(int)type];
        }

        /// <summary>
        /// The lock of the key, once the operations queued before this one are done; dispose it
        /// when done.
        /// </summary>
        public ETTask<CoroutineLock> Wait(CoroutineLockType type, long key, string name)
        {
            CoroutineLockTable table = this.Get(type);
            if (!table.TryGetValue(key, out CoroutineLockQueue queue))
            {
                queue = new CoroutineLockQueue(table, key);
                table.Add(key, queue);
            }
            return queue.Wait(name);
        }
    }
}

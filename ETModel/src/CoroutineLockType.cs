namespace ETModel
{
    /// <summary>
    /// The kinds of coroutine locks: each kind has its own queues, by key.
    /// </summary>
    public enum CoroutineLockType
    {
        /// <summary>
        /// Loading a role from the store, by role id.
        /// </summary>
        DB,

        /// <summary>
        /// Registering an account, by the account's hash.
        /// </summary>
        Account,

        /// <summary>
        /// Logging an account in, by the account's hash.
        /// </summary>
        Login,

        /// <summary>
        /// An action on a player, by role id.
        /// </summary>
        Player,

        Max,
    }
}

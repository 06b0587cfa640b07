namespace ETModel
{
    /// <summary>
    /// The states of a server: it starts, becomes ready, is opened to the players, and closes.
    /// </summary>
    public static class ServerState
    {
        public const int Starting = 0;
        public const int Open = 1;
        public const int Ready = 2;
        public const int Reloading = 3;
        public const int Closed = 4;

        private static readonly string[] s_Names = { "Starting", "Open", "Ready", "Reloading", "Closed" };

        public static string GetDesc(int state)
        {
            return state >= 0 && state < s_Names.Length ? $"{s_Names[state]}({state})" : $"Unknown({state})";
        }

        /// <summary>
        /// Started and not closing: ready or open.
        /// </summary>
        public static bool IsNormal(int state)
        {
            return state == Open || state == Ready;
        }
    }
}

namespace ETModel
{
    /// <summary>
    /// A mail being built, and its builders: Everyone (system mail every role gets) and Personal
    /// (one role's); and the texts that mails show.
    /// </summary>
    public abstract class Mail
    {
        /// <summary>
        /// The mail as it is stored.
        /// </summary>
        public abstract DData Export();

        public static class Everyone
        {
            public static EveryoneBody Create(string title, string content, params object[] args)
            {
                return new EveryoneBody { Title = title, Content = Format(content, args) };
            }
        }

        public static class Personal
        {
            public static PersonalBody Create(string title, string content, params object[] args)
            {
                return new PersonalBody { Title = title, Content = Format(content, args) };
            }
        }

        /// <summary>
        /// The server's text of the key (ServerResources); the key itself when it has none.
        /// </summary>
        public static string Localize(string key)
        {
            return ServerResources.Get(key);
        }

        private static string Format(string content, object[] args)
        {
            return args == null || args.Length == 0 ? content : string.Format(content, args);
        }
    }
}

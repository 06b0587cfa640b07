using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The logged-in clients by their session token; a role has at most one session.
    /// </summary>
    public class PlayerSessionComponent : SingleComponent<PlayerSessionComponent>
    {
        private readonly Dictionary<string, PlayerSession> sessions = new Dictionary<string, PlayerSession>();

        public int Count => this.sessions.Count;

        public IEnumerable<PlayerSession> GetAll()
        {
            return this.sessions.Values;
        }

        public PlayerSession Get(string token)
        {
            return token != null && this.sessions.TryGetValue(token, out PlayerSession session) ? session : null;
        }

        /// <summary>
        /// A new session for the player; its older one ends.
        /// </summary>
        public PlayerSession Create(Player player)
        {
            this.Remove(player);
            var session = new PlayerSession { Token = Guid.NewGuid().ToString("N"), Player = player };
            this.sessions.Add(session.Token, session);
            player.Session = session;
            return session;
        }

        /// <summary>
        /// Ends the player's session; the one ended, or null.
        /// </summary>
        public PlayerSession Remove(Player player)
        {
            PlayerSession session = player.Session;
            if (session != null)
            {
                this.sessions.Remove(session.Token);
                player.Session = null;
            }
            return session;
        }
    }

    public class PlayerSession
    {
        private const int MaxMessages = 100;

        public string Token;
        public Player Player;

        /// <summary>
        /// Messages pushed to the client that it has not fetched yet (the newest MaxMessages).
        /// </summary>
        public List<DData> Messages = new List<DData>();

        public void Push(DData message)
        {
            if (this.Messages.Count >= MaxMessages)
            {
                this.Messages.RemoveAt(0);
            }
            this.Messages.Add(message);
        }
    }
}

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
            player.IsLogined = true;
            return session;
        }

        public void Remove(Player player)
        {
            foreach (PlayerSession session in new List<PlayerSession>(this.sessions.Values))
            {
                if (session.Player == player)
                {
                    this.sessions.Remove(session.Token);
                    player.IsLogined = false;
                }
            }
        }
    }

    public class PlayerSession
    {
        public string Token;
        public Player Player;
    }
}

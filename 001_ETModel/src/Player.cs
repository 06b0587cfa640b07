namespace ETModel
{
    /// <summary>
    /// A role held in this server's memory.
    /// </summary>
    public class Player
    {
        public Role Role;

        /// <summary>
        /// The battles the player has been given and not fought yet, by battle type.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<int, DData> Battles = new System.Collections.Generic.Dictionary<int, DData>();

        /// <summary>
        /// The team that last fought a battle of each type.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<int, DData> BattleTeams = new System.Collections.Generic.Dictionary<int, DData>();

        /// <summary>
        /// What the player's current flows keep while it is online (not stored).
        /// </summary>
        public readonly DData Other = new DData();

        public string Guid => this.Role.Guid;

        public long GetItemNum(int itemId)
        {
            return this.Role.GetItemNum(itemId);
        }

        public string Name => this.Role.Profile.Name;

        public Player(Role role)
        {
            this.Role = role;
            role.Player = this;
        }
    }
}

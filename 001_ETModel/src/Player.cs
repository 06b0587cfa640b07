namespace ETModel
{
    /// <summary>
    /// A role held in this server's memory.
    /// </summary>
    public class Player
    {
        public Role Role;

        public string Guid => this.Role.Guid;

        public string Name => this.Role.Profile.Name;

        public Player(Role role)
        {
            this.Role = role;
            role.Player = this;
        }
    }
}

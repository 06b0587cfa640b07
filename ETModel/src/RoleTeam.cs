using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A team a role has set: hero unit ids by slot (slot 1 first, 0 for an empty slot).
    /// </summary>
    public class RoleTeam
    {
        public List<int> Heroes = new List<int>();

        public int GetHeroCount()
        {
            return this.Heroes.FindAll(id => id != 0).Count;
        }
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The guids of a role's friends.
    /// </summary>
    public class RoleFriends
    {
        public HashSet<string> Guids = new HashSet<string>();
    }
}

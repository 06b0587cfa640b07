using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A legion and its members by guid.
    /// </summary>
    public class Legion
    {
        public string Guid;
        public Dictionary<string, LegionMember> Members = new Dictionary<string, LegionMember>();

        public bool IsMember(string guid)
        {
            return guid != null && this.Members.ContainsKey(guid);
        }
    }
}

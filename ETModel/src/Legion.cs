using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A legion: its members by guid, its merchant's gift on sale and who joined its weekly
    /// wild roar.
    /// </summary>
    public class Legion
    {
        public string Guid;
        public string Name;
        public int Level = 1;
        public Dictionary<string, LegionMember> Members = new Dictionary<string, LegionMember>();
        public BargainInfo BargainInfo = new BargainInfo();
        public LegionWildRoarInfo LegionWildRoarInfo = new LegionWildRoarInfo();

        public bool IsMember(string guid)
        {
            return guid != null && this.Members.ContainsKey(guid);
        }
    }
}

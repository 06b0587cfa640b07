using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A legion in the legion cup: its team (member guids) and each member's most wins in a row.
    /// </summary>
    public class ZoneLegionCupMember
    {
        public string Guid;

        /// <summary>
        /// Member guid to most wins; printed as its JSON.
        /// </summary>
        public DData MaxMemberWinTimes = new DData();
        public List<string> TeamList = new List<string>();
    }
}

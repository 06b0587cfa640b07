using System.Collections.Generic;

namespace ETModel
{
    public class LegionWildRoarInfo
    {
        /// <summary>
        /// The guids of the members who joined this week's wild roar.
        /// </summary>
        public List<string> WeeklyMembers = new List<string>();
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The legions in the legion cup, by legion guid.
    /// </summary>
    public class ZoneLegionCupData
    {
        public Dictionary<string, ZoneLegionCupMember> Members = new Dictionary<string, ZoneLegionCupMember>();
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The Castle Peak ladder as stored: its profile and its members.
    /// </summary>
    public class CastlePeak : GameplayDomain
    {
        public CastlePeakProfile Profile = new CastlePeakProfile();
        public CastlePeakMembers Members = new CastlePeakMembers();

        public CastlePeakMember GetMember(string guid)
        {
            return this.Members.GetMember(guid);
        }

        public CastlePeakMember GetMember(int region, int score)
        {
            return this.Members.GetMember(region, score);
        }
    }
}

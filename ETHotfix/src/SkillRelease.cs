using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The data of the releases running on a battlefield, by release id; an ended release has none.
    /// </summary>
    public class SkillRelease
    {
        private readonly Dictionary<long, DData> releases = new Dictionary<long, DData>();

        public DData Get(long releaseID)
        {
            return this.releases.TryGetValue(releaseID, out DData data) ? data : null;
        }

        public void Add(long releaseID, DData data)
        {
            this.releases[releaseID] = data;
        }

        public void Remove(long releaseID)
        {
            this.releases.Remove(releaseID);
        }
    }
}

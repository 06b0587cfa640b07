using System.Collections.Generic;
using System.Runtime.Serialization;
using ETModel;
using Newtonsoft.Json;

namespace ETHotfix
{
    /// <summary>
    /// The ladder's members by guid, and above the first region by slot: a slot there holds at
    /// most one member, while first-region slots are each role's own progress against robots.
    /// </summary>
    public class CastlePeakMembers
    {
        public Dictionary<string, CastlePeakMember> Guids = new Dictionary<string, CastlePeakMember>();

        [JsonIgnore]
        private readonly Dictionary<int, Dictionary<int, CastlePeakMember>> regions = new Dictionary<int, Dictionary<int, CastlePeakMember>>();

        /// <summary>
        /// A buffer that callers sort scores in.
        /// </summary>
        [JsonIgnore]
        public readonly List<int> SortScores = new List<int>();

        [JsonIgnore]
        public int Count => this.Guids.Count;

        public void Clear()
        {
            this.Guids.Clear();
            this.regions.Clear();
        }

        public CastlePeakMember GetMember(string guid)
        {
            return guid != null && this.Guids.TryGetValue(guid, out CastlePeakMember member) ? member : null;
        }

        public CastlePeakMember GetMember(int region, int score)
        {
            return this.regions.TryGetValue(region, out Dictionary<int, CastlePeakMember> slots) ? slots.GetValueOrDefault(score) : null;
        }

        /// <summary>
        /// The members of a region above the first by score; null when it has none.
        /// </summary>
        public IDictionary<int, CastlePeakMember> GetMembers(int region)
        {
            return this.regions.GetValueOrDefault(region);
        }

        /// <summary>
        /// Puts the member at a slot, leaving the one it held; a score of 0 takes it off the
        /// ladder.
        /// </summary>
        public void Set(CastlePeakMember member, int region, int score)
        {
            this.Remove(member);
            if (score <= 0)
            {
                return;
            }
            member.Region = region;
            member.Score = score;
            this.Guids[member.Guid] = member;
            this.Index(member);
        }

        public void Remove(CastlePeakMember member)
        {
            this.Guids.Remove(member.Guid);
            if (this.regions.TryGetValue(member.Region, out Dictionary<int, CastlePeakMember> slots)
                && slots.GetValueOrDefault(member.Score) == member)
            {
                slots.Remove(member.Score);
            }
        }

        private void Index(CastlePeakMember member)
        {
            if (member.Region <= CastlePeakRegion.First)
            {
                return;
            }
            if (!this.regions.TryGetValue(member.Region, out Dictionary<int, CastlePeakMember> slots))
            {
                slots = new Dictionary<int, CastlePeakMember>();
                this.regions.Add(member.Region, slots);
            }
            slots[member.Score] = member;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.regions.Clear();
            foreach (CastlePeakMember member in this.Guids.Values)
            {
                this.Index(member);
            }
        }
    }
}

// Stand-in for the god-fall play services (other servers): each service keeps the members it is
// sent, in memory, and drops one when asked.
using System.Collections.Generic;

namespace Stubs
{
    public class GodFallService
    {
        private readonly Dictionary<int, HashSet<string>> members = new Dictionary<int, HashSet<string>>();

        public void AddMember(int service, string guid)
        {
            if (!this.members.TryGetValue(service, out HashSet<string> set))
            {
                set = new HashSet<string>();
                this.members.Add(service, set);
            }
            set.Add(guid);
        }

        /// <summary>
        /// Whether the member was in the service.
        /// </summary>
        public bool RemoveMember(int service, string guid)
        {
            return this.members.TryGetValue(service, out HashSet<string> set) && set.Remove(guid);
        }
    }
}

// Stand-in for the cluster's broadcast ("horn") service: the server sends it a line to show to
// the players of its dist or of its whole zone; it keeps the lines it is sent, by scope, in
// memory.
using System.Collections.Generic;

namespace Stubs
{
    public class HornService
    {
        private readonly Dictionary<string, List<Dictionary<string, object>>> lines = new Dictionary<string, List<Dictionary<string, object>>>();

        public void Send(string scope, Dictionary<string, object> line)
        {
            if (!this.lines.TryGetValue(scope, out List<Dictionary<string, object>> list))
            {
                list = new List<Dictionary<string, object>>();
                this.lines.Add(scope, list);
            }
            list.Add(line);
        }
    }
}

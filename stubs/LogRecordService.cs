// Stand-in for the log server: the game server sends it records (server-wide news of big draws,
// the charge records of paid draws); it keeps them by kind, in memory.
using System.Collections.Generic;

namespace Stubs
{
    public class LogRecordService
    {
        private readonly Dictionary<string, List<Dictionary<string, object>>> records = new Dictionary<string, List<Dictionary<string, object>>>();

        public void Add(string kind, Dictionary<string, object> record)
        {
            if (!this.records.TryGetValue(kind, out List<Dictionary<string, object>> list))
            {
                list = new List<Dictionary<string, object>>();
                this.records.Add(kind, list);
            }
            list.Add(record);
        }
    }
}

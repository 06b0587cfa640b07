using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The Manager's view of the dists it manages: each one's state (a ServerState), and the
    /// error of each whose last command failed.
    /// </summary>
    public class ManagerServerComponent : SingleComponent<ManagerServerComponent>
    {
        public Dictionary<int, int> States = new Dictionary<int, int>();
        public Dictionary<int, string> Failures = new Dictionary<int, string>();
    }
}

using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The Manager's view of the dists it manages (the cluster's dists): a dist it has not
    /// commanded yet is Ready; this process's own dist is as its server state says.
    /// </summary>
    public static class ManagerServerSystem
    {
        public static bool IsManaged(int dist)
        {
            return SingleComponent<ServerConfigComponent>.Instance.Cluster.GetGameServer(dist) != null;
        }

        public static int[] GetDists()
        {
            return SingleComponent<ServerConfigComponent>.Instance.Cluster.GameServers.Select(g => g.DistId).ToArray();
        }

        public static int GetState(this ManagerServerComponent self, int dist)
        {
            if (dist == App.DistId && SingleComponent<ServerStateComponent>.Instance != null)
            {
                return SingleComponent<ServerStateComponent>.Instance.State;
            }
            return self.States.TryGetValue(dist, out int state) ? state : ServerState.Ready;
        }

        public static async ETTask<string> GetDistState(this ManagerServerComponent self, int dist)
        {
            if (!IsManaged(dist))
            {
                return Serializer.JsonText.Serialize(AdminResult.Error(AdminResult.NotFound, $"dist {dist}"));
            }
            int state = self.GetState(dist);
            return Serializer.JsonText.Serialize(AdminResult.Success(new DData("dist", dist, "state", state, "desc", ServerState.GetDesc(state))));
        }

        /// <summary>
        /// The state of each managed dist of the list, by dist.
        /// </summary>
        public static async ETTask<DData> GetDistState(this ManagerServerComponent self, int[] dists)
        {
            var result = new DData();
            foreach (int dist in dists.Where(IsManaged))
            {
                result.Set(dist.ToString(), ServerState.GetDesc(self.GetState(dist)));
            }
            return result;
        }

        /// <summary>
        /// The dists the cluster settings keep disabled, with their names.
        /// </summary>
        public static async ETTask<DData> GetDisableDists(this ManagerServerComponent self)
        {
            var result = new DData();
            foreach (GameServerConfig game in SingleComponent<ServerConfigComponent>.Instance.Cluster.GameServers.Where(g => !g.Enable))
            {
                result.Set(game.DistId.ToString(), game.Name);
            }
            return result;
        }

        public static async ETTask<DData> GetDistsOfState(this ManagerServerComponent self, int state)
        {
            return Select(self, s => s == state);
        }

        public static async ETTask<DData> GetDistsNonState(this ManagerServerComponent self, int state)
        {
            return Select(self, s => s != state);
        }

        private static DData Select(ManagerServerComponent self, System.Func<int, bool> match)
        {
            var result = new DData();
            foreach (int dist in GetDists().Where(d => match(self.GetState(d))))
            {
                result.Set(dist.ToString(), ServerState.GetDesc(self.GetState(dist)));
            }
            return result;
        }

        /// <summary>
        /// The dists whose last command failed, with the error.
        /// </summary>
        public static async ETTask<DData> GetFailDists(this ManagerServerComponent self)
        {
            var result = new DData();
            foreach (var failure in self.Failures)
            {
                result.Set(failure.Key.ToString(), failure.Value);
            }
            return result;
        }

        /// <summary>
        /// The servers (app ids) of the failed dists, with the error.
        /// </summary>
        public static async ETTask<DData> GetFailServers(this ManagerServerComponent self)
        {
            var result = new DData();
            foreach (var failure in self.Failures)
            {
                GameServerConfig game = SingleComponent<ServerConfigComponent>.Instance.Cluster.GetGameServer(failure.Key);
                result.Set((game?.AppId ?? 0).ToString(), failure.Value);
            }
            return result;
        }
    }
}

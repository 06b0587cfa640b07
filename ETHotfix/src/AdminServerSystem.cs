using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The Manager's commands to the servers of the dists it manages. This process plays each of
    /// them, so a command reaches it in process: a state is kept for each dist (this process's
    /// own dist is its server state), and a reload reloads this process. A command that throws
    /// marks its dist failed. Dist 0 means every dist.
    /// </summary>
    public static class AdminServerSystem
    {
        private static async ETTask<string> Command(ManagerServerComponent manager, int dist, Func<int, ETTask> command)
        {
            int[] dists = dist == 0 ? ManagerServerSystem.GetDists() : new[] { dist };
            if (dist != 0 && !ManagerServerSystem.IsManaged(dist))
            {
                return Serializer.JsonText.Serialize(AdminResult.Error(AdminResult.NotFound, $"dist {dist}"));
            }
            var done = new DData();
            var failed = new DData();
            foreach (int d in dists)
            {
                try
                {
                    await command(d);
                    manager.Failures.Remove(d);
                    done.Set(d.ToString(), ServerState.GetDesc(manager.GetState(d)));
                }
                catch (Exception e)
                {
                    manager.Failures[d] = e.Message;
                    failed.Set(d.ToString(), e.Message);
                    Log.Error($"command to dist {d} failed: {e}");
                }
            }
            return Serializer.JsonText.Serialize(failed.Count > 0 ? AdminResult.Error(AdminResult.Failed, failed) : AdminResult.Success(done));
        }

        private static ManagerServerComponent Manager => SingleComponent<ManagerServerComponent>.Instance;

        private static async ETTask SetState(int dist, int state)
        {
            if (dist == App.DistId)
            {
                await SingleComponent<ServerStateComponent>.Instance.SetState(state);
            }
            else
            {
                Manager.States[dist] = state;
            }
        }

        public static ETTask<string> SetDistState(this AdminServerComponent self, int dist, int state)
        {
            return Command(Manager, dist, d => SetState(d, state));
        }

        /// <summary>
        /// Reloads every dist's server.
        /// </summary>
        public static ETTask<string> Reload(this AdminServerComponent self)
        {
            return self.ReloadDist(0);
        }

        public static async ETTask<string> ReloadDist(this AdminServerComponent self, int dist)
        {
            bool reloaded = false;
            return await Command(Manager, dist, async d =>
            {
                if (!reloaded)
                {
                    reloaded = true;
                    await SingleComponent<ServerStateComponent>.Instance.Reload();
                }
            });
        }

        /// <summary>
        /// Closes a dist's server: its players are saved and its state is Closed (this process
        /// goes on for the other dists and the Manager).
        /// </summary>
        public static ETTask<string> ShutdownDist(this AdminServerComponent self, int dist)
        {
            return Command(Manager, dist, async d =>
            {
                if (d == App.DistId)
                {
                    await SingleComponent<PlayerComponent>.Instance.SaveAll();
                }
                await SetState(d, ServerState.Closed);
            });
        }

        /// <summary>
        /// Closes every dist's server.
        /// </summary>
        public static async ETTask Shutdown(this AdminServerComponent self)
        {
            Log.Info(await self.ShutdownDist(0));
        }
    }
}

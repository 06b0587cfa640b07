using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Merging this server's zone: after the cluster settings put the dists of several zones under
    /// one cross server, the server takes the merged zone (its dists, its newest opening).
    /// </summary>
    public static class ZoneMergeComponentSystem
    {
        public static async ETTask Execute(this ZoneMergeComponent self)
        {
            SingleComponent<ServerConfigComponent>.Instance.Reload();
            CrossServerConfig cross = App.Config.CrossServer;
            var dists = cross.GetDists(DateMgr.Game.Now);
            self.CrossServerId = cross.Id;
            self.Dists = dists.Select(d => d.DistId).ToList();
            self.MergeTime = DateMgr.Game.Now;
            Log.Info($"zone of cross server {cross.Id} merged: dists {string.Join(",", self.Dists)}, newest opened {DateMgr.Game.GetTimeDesc(GameWorld.I.Zone.LastOpenTime)}");
            await ETTask.CompletedTask;
        }
    }
}

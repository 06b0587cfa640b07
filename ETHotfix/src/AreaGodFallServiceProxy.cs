using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// This server's side of a god-fall play service (another server; Remote reaches it).
    /// </summary>
    public class AreaGodFallServiceProxy : IPlayServiceProxy
    {
        public static Stubs.GodFallService Remote = new Stubs.GodFallService();

        public int Service { get; }

        public AreaGodFallServiceProxy(int service)
        {
            this.Service = service;
        }

        /// <summary>
        /// Has the service drop the member: what it did, empty when the member was not in it.
        /// </summary>
        public async ETTask<string> RemoveMember(string guid)
        {
            bool removed = Remote.RemoveMember(this.Service, guid);
            await ETTask.CompletedTask;
            return removed ? $"神陨服务[{this.Service}]移除成员{guid}" : "";
        }
    }

    /// <summary>
    /// An area talks to every god-fall service of the service table.
    /// </summary>
    [ObjectSystem]
    public class AreaPlayServiceComponentAwakeSystem : AwakeSystem<AreaPlayServiceComponent>
    {
        public override void Awake(AreaPlayServiceComponent self)
        {
            foreach (GodFallServiceConfig config in GodFallServiceConfigCategory.Instance.Values)
            {
                self.Proxies[config.Id] = new AreaGodFallServiceProxy(config.Id);
            }
        }
    }
}

using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The proxies of the play services (other servers) this area talks to, by service id.
    /// </summary>
    public class AreaPlayServiceComponent : SingleComponent<AreaPlayServiceComponent>
    {
        public Dictionary<int, IPlayServiceProxy> Proxies = new Dictionary<int, IPlayServiceProxy>();
    }
}

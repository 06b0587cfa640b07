using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// At a day's start the roles in memory start their daily counts afresh.
    /// </summary>
    [Event("Daily")]
    public class Event_Role_Day : AEvent
    {
        public override void Run()
        {
            SingleComponent<PlayerComponent>.Instance?.BroadcastAction(role => role.RefreshDaily(), "RefreshDaily");
        }
    }
}

/*
 * When a role enters the world, this handler syncs that role's cross-server cup match state. It
 * completes without waiting on anything.
 */
using ETModel;

namespace ETHotfix
{
    // ReSharper disable once InconsistentNaming
    [AsyncEvent]
    public class EnterWorld_ZoneCup : AAsyncEvent<AsyncEvent.EnterWorld>
    {
        protected override async ETTask Run(AsyncEvent.EnterWorld arg)
        {
            // 跨服杯赛同步
            SingleComponent<CupMatchComponent>.Instance.Sync(arg.Role);

            await ETTask.CompletedTask;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A role entering the world takes its ladder slot and, when its god season data is old, its
    /// god-region place.
    /// </summary>
    [AsyncEvent]
    public class EnterWorld_CastlePeak : AAsyncEvent<AsyncEvent.EnterWorld>
    {
        protected override async ETTask Run(AsyncEvent.EnterWorld arg)
        {
            CastlePeakComponent peak = CastlePeakComponent.Instance;
            if (peak?.GodTimer == null)
            {
                return;
            }
            peak.Sync(arg.Role);
            peak.SyncGod(arg.Role);
            await ETTask.CompletedTask;
        }
    }
}

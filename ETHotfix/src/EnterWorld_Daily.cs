using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A role entering the world on a later day than its daily counts starts them afresh.
    /// </summary>
    [AsyncEvent]
    public class EnterWorld_Daily : AAsyncEvent<AsyncEvent.EnterWorld>
    {
        protected override async ETTask Run(AsyncEvent.EnterWorld arg)
        {
            arg.Role.RefreshDaily();
            await ETTask.CompletedTask;
        }
    }
}

using System;
using System.Threading.Tasks;

namespace ETModel
{
    /// <summary>
    /// Runs blocking work (file scans) off the main loop; the awaiting code resumes on the main
    /// thread.
    /// </summary>
    public class Executor
    {
        public static readonly Executor I = new Executor();

        public ETTask<T> Wait<T>(Func<T> work, string name)
        {
            var tcs = ETTask<T>.Create();
            Task.Run(work).ContinueWith(t => MainThreadSynchronizationContext.Instance.Post(() =>
            {
                if (t.IsFaulted)
                {
                    Log.Warning($"{name} failed: {t.Exception.InnerException.Message}");
                    tcs.SetException(t.Exception.InnerException);
                }
                else
                {
                    tcs.SetResult(t.Result);
                }
            }));
            return tcs;
        }
    }
}

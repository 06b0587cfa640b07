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

        public async ETTask<T> Wait<T>(Func<T> work, string name)
        {
            try
            {
                return await Resume(Task.Run(work), r => r);
            }
            catch (Exception e)
            {
                Log.Warning($"{name} failed: {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// The task's result, converted, or its exception, given on the main thread.
        /// </summary>
        internal static ETTask<R> Resume<T, R>(Task<T> task, Func<T, R> convert)
        {
            var tcs = ETTask<R>.Create();
            task.ContinueWith(t => MainThreadSynchronizationContext.Instance.Post(() =>
            {
                if (t.IsFaulted)
                {
                    tcs.SetException(t.Exception.InnerException);
                }
                else
                {
                    tcs.SetResult(convert(t.Result));
                }
            }));
            return tcs;
        }
    }
}

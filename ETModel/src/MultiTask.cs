using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Tasks started together and awaited together: Add each running task, then await Run.
    /// </summary>
    public class MultiTask : IDisposable
    {
        private readonly List<ETTask> tasks = new List<ETTask>();

        public static MultiTask Create()
        {
            return new MultiTask();
        }

        public void Add(ETTask task)
        {
            this.tasks.Add(task);
        }

        /// <summary>
        /// Done when every task is; the first failure is thrown after all have ended.
        /// </summary>
        public async ETTask Run()
        {
            Exception first = null;
            foreach (ETTask task in this.tasks)
            {
                try
                {
                    await task;
                }
                catch (Exception e)
                {
                    first ??= e;
                }
            }
            this.tasks.Clear();
            if (first != null)
            {
                throw first;
            }
        }

        public void Dispose()
        {
            this.tasks.Clear();
        }
    }
}

/*
 * Base for disposable components: Dispose marks the object disposed before calling the OnDisposed
 * hook. The hook therefore runs at most once, even if it calls Dispose again.
 */
using System;

namespace ETModel
{
    public abstract class Component : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            this.IsDisposed = true;
            this.OnDisposed();
        }

        protected virtual void OnDisposed()
        {
        }
    }
}

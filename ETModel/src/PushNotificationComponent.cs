/*
 * Component that holds a ChainTimer and an IPushNotification and, when disposed, disposes the
 * timer before the base cleanup runs.
 */
namespace ETModel
{
    public class PushNotificationComponent : SingleComponent<PushNotificationComponent>
    {
        public ChainTimer Timer;
        public IPushNotification PN;

        protected override void OnDisposed()
        {
            // The null check lets disposal run when no timer was ever set.
            Timer?.Dispose();
            Timer = null;
            base.OnDisposed();
        }
    }
}

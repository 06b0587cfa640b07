namespace ETModel
{
    /// <summary>
    /// A component of which the process holds one: the newest one created is the Instance, and it
    /// stops being the Instance when it is disposed.
    /// </summary>
    public abstract class SingleComponent<T> : Component where T : SingleComponent<T>
    {
        public static T Instance { get; private set; }

        protected SingleComponent()
        {
            Instance = (T)this;
        }

        protected override void OnDisposed()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}

namespace ETModel
{
    /// <summary>
    /// A process-wide entity of which the process holds one (the coroutine locks, the mail
    /// store): the newest one created is the Instance, as for a SingleComponent.
    /// </summary>
    public abstract class SingleEntity<T> : SingleComponent<T> where T : SingleEntity<T>
    {
    }
}

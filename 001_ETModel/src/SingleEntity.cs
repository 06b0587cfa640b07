namespace ETModel
{
    /// <summary>
    /// An entity of which the process holds one, reached through Instance like a SingleComponent.
    /// </summary>
    public abstract class SingleEntity<T> : SingleComponent<T> where T : SingleEntity<T>
    {
    }
}

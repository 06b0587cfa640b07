namespace ETModel
{
    /// <summary>
    /// This server's side of a play service: the service id it talks to.
    /// </summary>
    public interface IPlayServiceProxy
    {
        int Service { get; }
    }
}

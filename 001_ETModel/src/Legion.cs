namespace ETModel
{
    /// <summary>
    /// A legion (guild) of roles.
    /// </summary>
    public class Legion
    {
        public string Guid;
    }
}

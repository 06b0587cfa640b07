namespace ETHotfix
{
    /// <summary>
    /// A role shown by its model and name (a robot has no guid).
    /// </summary>
    public class RoleModelInfo
    {
        public long ActorId;
        public string Guid;
        public int Model;
        public string Name;
    }
}

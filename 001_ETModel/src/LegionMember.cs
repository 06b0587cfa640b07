namespace ETModel
{
    /// <summary>
    /// A role in a legion.
    /// </summary>
    public class LegionMember
    {
        public string Guid;
    }
}

namespace ETModel
{
    /// <summary>
    /// A read copy of a legion, held by a server that is not its home.
    /// </summary>
    public class LegionReplica
    {
        public string Guid;
        public string Name;
        public int Level;
    }
}

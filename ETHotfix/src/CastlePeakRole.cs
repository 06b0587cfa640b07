namespace ETHotfix
{
    /// <summary>
    /// A ladder slot as the client shows it: a member with its looks, or a robot (no guid).
    /// </summary>
    public class CastlePeakRole
    {
        public string Guid;
        public long ActorId;
        public int Region;
        public int Score;
        public int Icon;
        public int Frame;
        public long Power;
        public string Name;
    }
}

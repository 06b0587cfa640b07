namespace ETHotfix
{
    /// <summary>
    /// A role on the ladder and its slot: the region and the score (its place in the region, the
    /// region's top score is first).
    /// </summary>
    public class CastlePeakMember
    {
        public string Guid;
        public long ActorId;
        public int Region;
        public int Score;
    }
}

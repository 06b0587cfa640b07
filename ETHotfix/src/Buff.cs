namespace ETHotfix
{
    /// <summary>
    /// A buff on a unit: who gave it, when it runs out and its stacks.
    /// </summary>
    public class Buff
    {
        public long Id;
        public long FromId;
        public int EndFrame;
        public readonly RefCounter RefCounter = new RefCounter();
    }
}

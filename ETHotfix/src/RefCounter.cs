namespace ETHotfix
{
    /// <summary>
    /// How many times a thing is held.
    /// </summary>
    public class RefCounter
    {
        public int RefCount;
    }
}

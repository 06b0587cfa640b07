namespace ETHotfix
{
    /// <summary>
    /// The ladder's timer state as last handled, and the start of the day it opened.
    /// </summary>
    public class CastlePeakProfile
    {
        public long Version;
        public int State;

        public void Clear()
        {
            this.Version = 0;
            this.State = 0;
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// The 1-based slot of a ten-draw at which each guard fired, 0 when it did not.
    /// </summary>
    public class DrawResult
    {
        public int GuardNormal;
        public int GuardSpecial;
        public int Dimming;
        public int OrangeSSS;
        public int OrangeSS;
    }
}

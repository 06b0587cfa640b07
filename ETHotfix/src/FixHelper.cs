namespace ETHotfix
{
    public static class FixHelper
    {
        /// <summary>
        /// Seconds to the milliseconds that FrameTimer waits.
        /// </summary>
        public static long MilliSec(this float seconds)
        {
            return MilliSec((Fix64)seconds);
        }

        public static long MilliSec(Fix64 seconds)
        {
            return (seconds * 1000).int_value;
        }
    }
}

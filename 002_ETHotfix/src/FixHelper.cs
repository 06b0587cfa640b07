namespace ETHotfix
{
    public static class FixHelper
    {
        /// <summary>
        /// Seconds to the milliseconds that FrameTimer waits.
        /// </summary>
        public static long MicroSec(this float seconds)
        {
            return MicroSec((Fix64)seconds);
        }

        public static long MicroSec(Fix64 seconds)
        {
            return (seconds * 1000).int_value;
        }
    }
}

namespace ETHotfix
{
    /// <summary>
    /// Quality comparisons on an int quality (callers leave out values of 66 and up, which are unit
    /// ids).
    /// </summary>
    public static class QualityHelper
    {
        public static bool IsQualityGreaterOrEqual(this int quality, Quality other)
        {
            return quality >= (int)other;
        }

        public static bool IsQualityGreater(this int quality, int other)
        {
            return quality > other;
        }

        public static bool IsQualitySmaller(this int quality, int other)
        {
            return quality < other;
        }

        public static bool IsQualityGreater(this int quality, Quality other)
        {
            return quality > (int)other;
        }

        public static bool IsQualitySmaller(this int quality, Quality other)
        {
            return quality < (int)other;
        }
    }
}

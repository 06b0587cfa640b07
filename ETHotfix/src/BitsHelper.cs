namespace ETHotfix
{
    public static class BitsHelper
    {
        /// <summary>
        /// Whether bit n (0 the lowest) of the flags is set.
        /// </summary>
        public static bool CheckBit(int flags, int n)
        {
            return n >= 0 && n < 32 && (flags & (1 << n)) != 0;
        }
    }
}

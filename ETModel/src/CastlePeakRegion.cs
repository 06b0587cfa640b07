namespace ETModel
{
    /// <summary>
    /// The regions of the Castle Peak ladder, from the first (lowest) up to the last, and the
    /// cross-server god region above them; regions are consecutive.
    /// </summary>
    public static class CastlePeakRegion
    {
        public const int First = 1;
        public const int Second = First + 1;
        public const int Last = 6;
        public const int GodRegion = Last + 1;
    }
}

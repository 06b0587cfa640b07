using System;
using System.Threading;

namespace ETModel
{
    /// <summary>
    /// 64-bit ids: 30 bits of seconds since 2020-01-01 (UTC), 18 bits of the app that made it and
    /// 15 bits of sequence (32768 ids a second). App 0 makes the robots' ids.
    /// </summary>
    public static class IdGenerater
    {
        private const int SeqBits = 15;
        private const int AppBits = 18;
        private static readonly DateTime s_Epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static long s_Last;

        public static long GenerateId()
        {
            return GenerateId(App.AppId);
        }

        public static long GenerateId(int appId)
        {
            long time = (long)(DateTime.UtcNow - s_Epoch).TotalSeconds;
            long id = (time << (AppBits + SeqBits)) | ((long)appId << SeqBits);
            while (true)
            {
                long last = Interlocked.Read(ref s_Last);
                // Within one second and app the sequence counts up.
                long next = (last >> SeqBits) == (id >> SeqBits) ? last + 1 : id;
                if (Interlocked.CompareExchange(ref s_Last, next, last) == last)
                {
                    return next;
                }
            }
        }

        public static int GetAppId(long id)
        {
            return (int)((id >> SeqBits) & ((1L << AppBits) - 1));
        }

        public static DateTime GetTime(long id)
        {
            return s_Epoch.AddSeconds(id >> (AppBits + SeqBits)).ToLocalTime();
        }
    }
}

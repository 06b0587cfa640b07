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
            while (true)
            {
                long last = Interlocked.Read(ref s_Last);
                // Within one second the sequence counts up, whichever app the id is for, so ids of
                // one app made around those of another never repeat.
                long next = (last >> SeqBits) == time ? last + 1 : time << SeqBits;
                if (Interlocked.CompareExchange(ref s_Last, next, last) == last)
                {
                    return (time << (AppBits + SeqBits)) | ((long)appId << SeqBits) | (next & ((1L << SeqBits) - 1));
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

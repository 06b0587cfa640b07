using System;
using System.Globalization;

namespace ETModel
{
    /// <summary>
    /// The clocks of the server: Local is the machine's, Game is the one the game's rules follow
    /// (it can be moved ahead of the local one).
    /// </summary>
    public static class DateMgr
    {
        public static readonly DateClock Local = new DateClock();
        public static readonly DateClock Game = new DateClock();
    }

    /// <summary>
    /// A clock in unix seconds of local time.
    /// </summary>
    public sealed class DateClock
    {
        public const string StdFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Seconds this clock runs ahead of the machine's.
        /// </summary>
        public long Offset { get; set; }

        public DateTime NowDate => DateTime.Now.AddSeconds(this.Offset);

        public int Now => (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + this.Offset);

        public string NowStdFormat => this.NowDate.ToString(StdFormat, CultureInfo.InvariantCulture);

        /// <summary>
        /// Now as yyyyMMddHHmmss, for file names.
        /// </summary>
        public string NowFormat => this.NowDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

        public string GetFormatTime(string format)
        {
            return this.NowDate.ToString(format, CultureInfo.InvariantCulture);
        }

        public DateTime ToDate(long time)
        {
            return DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime;
        }

        public int GetTime(DateTime date)
        {
            return (int)new DateTimeOffset(date).ToUnixTimeSeconds();
        }

        public int GetTime(string desc, string format = StdFormat)
        {
            return this.GetTime(DateTime.ParseExact(desc, format, CultureInfo.InvariantCulture));
        }

        public string GetTimeDesc(long time, string format = StdFormat)
        {
            return this.ToDate(time).ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The start of today.
        /// </summary>
        public int GetDayStartTime()
        {
            return this.GetDayStartTime(this.Now);
        }

        /// <summary>
        /// The start of the local day that holds the given time.
        /// </summary>
        public int GetDayStartTime(long time)
        {
            return this.GetTime(this.ToDate(time).Date);
        }

        /// <summary>
        /// The start of the local week (Monday 00:00) that holds the given time.
        /// </summary>
        public int GetWeekStartTime(long time)
        {
            DateTime day = this.ToDate(time).Date;
            return this.GetTime(day.AddDays(-(((int)day.DayOfWeek + 6) % 7)));
        }

        public int GetWeekStartTime()
        {
            return this.GetWeekStartTime(this.Now);
        }
    }
}

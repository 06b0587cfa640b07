/*
 * Console logger for the data-acquisition code, switched by the static Enable flag. Every overload
 * returns at once when the flag is off, and each output line carries a [DataAcquisition] tag and
 * the local time to the millisecond.
 */
using System;

namespace ETModel
{
    public class DALog
    {
        /// <summary>
        /// Defaults to false, so nothing is printed until some code turns it on; DABatchConsumer
        /// also checks it before reading response text.
        /// </summary>
        public static bool Enable { get; set; }

        public static void Log(string message)
        {
            if (!Enable)
            {
                return;
            }

            Console.WriteLine(
                $"[DataAcquisition][{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}] {message}");
        }

        /// <summary>
        /// The fixed-arity overloads format first and then reuse the single-string Log for the
        /// prefix and the output.
        /// </summary>
        public static void Log(string format, object arg0)
        {
            if (!Enable)
            {
                return;
            }

            Log(string.Format(format, arg0));
        }

        public static void Log(string format, object arg0, object arg1)
        {
            if (!Enable)
            {
                return;
            }

            Log(string.Format(format, arg0, arg1));
        }

        public static void Log(string format, object arg0, object arg1, object arg2)
        {
            if (!Enable)
            {
                return;
            }

            Log(string.Format(format, arg0, arg1, arg2));
        }

        /// <summary>
        /// Used for four or more arguments or an explicit array; it builds the prefix itself and
        /// leaves the formatting to Console.WriteLine.
        /// </summary>
        public static void Log(string format, params object[] args)
        {
            if (!Enable)
            {
                return;
            }

            var message = string.Format($"[DataAcquisition][{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}] ");
            if (args != null)
            {
                Console.WriteLine(message + format, args);
            }
            else
            {
                Console.WriteLine(message + format, null, null);
            }
        }
    }
}

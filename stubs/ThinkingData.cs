// Stand-in for the ThinkingData analytics SDK: the consumer contract the game's uploaders implement, its exception and its console log.
using System;
using System.Collections.Generic;

namespace ThinkingData
{
    // Marker so that the ThinkingData namespace exists and `using ThinkingData;` compiles.
    internal static class TDMarker
    {
    }
}

namespace ThinkingData.Analytics
{
    public interface ITDConsumer
    {
        void Send(Dictionary<string, object> message);

        void Flush();

        void Close();

        bool IsStrict();
    }

    /// <summary>
    /// The SDK's client; the game's components only hold one.
    /// </summary>
    public class TDAnalytics
    {
    }

    public class TDException : Exception
    {
        public TDException(string message) : base(message)
        {
        }

        public TDException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class TDLog
    {
        public static bool Enable { get; set; }

        public static void Log(string format, params object[] args)
        {
            if (!Enable)
            {
                return;
            }

            string text = string.Format(format, args ?? Array.Empty<object>());
            Console.WriteLine("[ThinkingData][" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "] " + text);
        }
    }
}

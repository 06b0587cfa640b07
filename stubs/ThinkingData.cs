// Stand-in for the ThinkingData analytics SDK: TDAnalytics builds track events and hands them to an ITDConsumer.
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

    public class TDAnalytics
    {
        private readonly ITDConsumer consumer;

        public TDAnalytics(ITDConsumer consumer)
        {
            this.consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
        }

        public void Track(string accountId, string eventName, Dictionary<string, object> properties)
        {
            Dictionary<string, object> message = new Dictionary<string, object>
            {
                { "#account_id", accountId },
                { "#type", "track" },
                { "#event_name", eventName },
                { "#time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                { "properties", properties != null ? new Dictionary<string, object>(properties) : new Dictionary<string, object>() },
            };
            this.consumer.Send(message);
        }

        public void Flush()
        {
            this.consumer.Flush();
        }

        public void Close()
        {
            this.consumer.Close();
        }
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

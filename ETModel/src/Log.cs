using System;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ETModel
{
    /// <summary>
    /// The game's logger. Each category writes its own files under the log root,
    /// &lt;root&gt;/&lt;Category&gt;/&lt;Category&gt;-&lt;AppType&gt;-&lt;AppId:D4&gt;-&lt;yyyyMMdd&gt;.log, one line an entry
    /// that starts with its time as yyyy-MM-dd HH:mm:ss.ffff. Acquisition and Analytics hold the
    /// analytics events that could not be uploaded, one JSON object a line.
    /// </summary>
    public static class Log
    {
        private static readonly Logger s_Trace = LogManager.GetLogger("Trace");
        private static readonly Logger s_Debug = LogManager.GetLogger("Debug");
        private static readonly Logger s_Info = LogManager.GetLogger("Info");
        private static readonly Logger s_Warning = LogManager.GetLogger("Warning");
        private static readonly Logger s_Error = LogManager.GetLogger("Error");
        private static readonly Logger s_Fatal = LogManager.GetLogger("Fatal");
        private static readonly Logger s_Acquisition = LogManager.GetLogger("Acquisition");
        private static readonly Logger s_Analytics = LogManager.GetLogger("Analytics");
        private static readonly Logger s_Event = LogManager.GetLogger("Event");

        /// <summary>
        /// Points every category at the given log root and names the files after this app.
        /// </summary>
        public static void Init(string root, AppType appType, int appId, bool console = true)
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = $"{System.IO.Path.GetFullPath(root).Replace("\\", "/")}/${{logger}}/${{logger}}-{appType}-{appId:D4}-${{date:format=yyyyMMdd}}.log",
                Layout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss.ffff} ${message}${onexception:${newline}${exception:format=tostring}}",
                KeepFileOpen = false,
            };
            config.AddRuleForAllLevels(file);
            if (console)
            {
                var stdout = new ConsoleTarget("console")
                {
                    Layout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss.ffff} [${logger}] ${message}${onexception:${newline}${exception:format=tostring}}",
                };
                foreach (string name in new[] { "Info", "Warning", "Error", "Fatal" })
                {
                    config.AddRule(LogLevel.Trace, LogLevel.Fatal, stdout, name, true);
                }
                config.AddRule(LogLevel.Warn, LogLevel.Fatal, stdout, "Event", true);
            }
            LogManager.Configuration = config;
        }

        public static void Trace(string message) => s_Trace.Trace(message);

        public static void Debug(string message) => s_Debug.Debug(message);

        public static void Info(string message) => s_Info.Info(message);

        public static void Warning(string message) => s_Warning.Warn(message);

        public static void Error(string message) => s_Error.Error(message);

        public static void Error(Exception e) => s_Error.Error(e.ToString());

        public static void Fatal(string message) => s_Fatal.Fatal(message);

        public static void Acquisition(string message) => s_Acquisition.Info(message);

        public static void Analytics(string message) => s_Analytics.Info(message);

        /// <summary>
        /// A gameplay event (a season's node, a balance...).
        /// </summary>
        public static void Event(string message) => s_Event.Info(message);

        /// <summary>
        /// A gameplay event that someone should look at; the console shows it too.
        /// </summary>
        public static void EventRed(string message) => s_Event.Warn(message);

        public static void Flush() => LogManager.Flush();
    }
}

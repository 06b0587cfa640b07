using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// A set of console commands: each public method is a command typed as Name + method name.
    /// </summary>
    public abstract class AReplCommandProvider
    {
        public abstract string Name { get; }

        /// <summary>
        /// Where a command prints: each Print is one line of the console.
        /// </summary>
        public class ExecutionContext
        {
            private readonly TextWriter writer;

            public ExecutionContext(TextWriter writer)
            {
                this.writer = writer;
            }

            public void Print(string text)
            {
                this.writer.WriteLine(text);
                this.writer.Flush();
            }

            public void Print(object value)
            {
                this.Print(Format(value));
            }

            public static string Format(object value)
            {
                switch (value)
                {
                    case null:
                        return "null";
                    case string s:
                        return s;
                    case IDictionary:
                        return Serializer.JsonText.Serialize(value);
                    case IEnumerable list:
                        return "[" + string.Join(",", list.Cast<object>().Select(Format)) + "]";
                    default:
                        return value.ToString();
                }
            }
        }
    }
}

using System;
using System.IO;
using ETModel;
using Xunit;

namespace Tests
{
    public class TestCommands : AReplCommandProvider
    {
        public override string Name => "t.";

        public string Time(string desc) => "string:" + desc;

        public string Time(long time, string format = "yyyy") => $"long:{time}:{format}";

        public void Pick(ExecutionContext context, int[] ids, bool flag) => context.Print($"ints:{string.Join("|", ids)}:{flag}");

        public void Pick(ExecutionContext context, string[] names, bool flag) => context.Print($"strings:{string.Join("|", names)}:{flag}");

        public void Mail(ExecutionContext context, DData data, string prompt = null) => context.Print($"{data.QueryInt("id")}:{prompt ?? "none"}");

        public async ETTask<string> Later(int n)
        {
            await ETTask.CompletedTask;
            return $"later:{n}";
        }

        public void Fail() => throw new InvalidOperationException("GameServer");
    }

    public class ReplTests
    {
        private static string Run(string line)
        {
            TestEnv.Init();
            var repl = new ReplComponent();
            repl.Load(new[] { typeof(TestCommands).Assembly });
            var output = new StringWriter();
            var task = repl.Execute(new AReplCommandProvider.ExecutionContext(output), line);
            Assert.True(task.IsCompleted);
            task.GetResult();
            return output.ToString().Trim();
        }

        [Fact]
        public void OverloadsAreChosenByCountAndTokenKind()
        {
            Assert.Equal("string:20240101000000", Run("t.Time \"20240101000000\""));
            Assert.Equal("long:20240101000000:yyyy", Run("t.Time 20240101000000"));
            Assert.Equal("long:5:MM", Run("t.Time 5 \"MM\""));
            Assert.Equal("ints:1|2:True", Run("t.Pick [1,2] true"));
            Assert.Equal("strings:a|b c:False", Run("t.Pick [\"a\", \"b c\"] false"));
            Assert.Equal("7:none", Run("t.Mail {\"id\": 7}"));
            Assert.Equal("7:hi", Run("t.Mail {\"id\": 7, \"x\": \"}\"} hi"));
        }

        [Fact]
        public void ResultsAreAwaitedAndErrorsPrinted()
        {
            Assert.Equal("later:3", Run("t.Later 3"));
            Assert.Equal("InvalidOperationException: GameServer", Run("t.Fail"));
            Assert.StartsWith("No form of t.Time", Run("t.Time true"));
            Assert.Equal("Unknown command: gm.Nothing", Run("gm.Nothing 1"));
            Assert.StartsWith("FormatException", Run("t.Time \"open"));
        }
    }
}

using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client's gate: login, sessions and the command router.
    /// </summary>
    public class GateTests
    {
        public GateTests()
        {
            TestEnv.Gate();
        }

        private static string PostHttp(int port, string path, string body)
        {
            using var client = new HttpClient();
            var task = client.PostAsync($"http://127.0.0.1:{port}{path}", new StringContent(body, Encoding.UTF8, "application/json"));
            TestEnv.Pump(() => task.IsCompleted);
            var read = task.Result.Content.ReadAsStringAsync();
            read.Wait();
            return read.Result;
        }

        [Fact]
        public void LoginRegistersThenChecksThePassword()
        {
            int port = TestEnv.FreePort();
            var gate = new GateComponent();
            gate.Start(port);
            try
            {
                string account = "gate" + Guid.NewGuid().ToString("N");
                var first = Serializer.JsonText.Deserialize<DData>(PostHttp(port, "/login", $"{{\"account\":\"{account}\",\"password\":\"pw1\"}}"));
                Assert.True(first.QueryString("session") != null, first.ToString());
                string guid = first.QueryString("guid");
                Assert.NotNull(TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(guid, "Profile"))));

                var again = Serializer.JsonText.Deserialize<DData>(PostHttp(port, "/login", $"{{\"account\":\"{account}\",\"password\":\"pw1\"}}"));
                Assert.Equal(guid, again.QueryString("guid"));
                Assert.Equal("127.0.0.1", SingleComponent<PlayerSessionComponent>.Instance.Get(again.QueryString("session")).Player.Role.Profile.Ip);
                Assert.NotEqual(first.QueryString("session"), again.QueryString("session"));
                Assert.Null(SingleComponent<PlayerSessionComponent>.Instance.Get(first.QueryString("session")));

                var wrong = Serializer.JsonText.Deserialize<DData>(PostHttp(port, "/login", $"{{\"account\":\"{account}\",\"password\":\"pw2\"}}"));
                Assert.Equal(CodeDef.Account_Password_Error, wrong.QueryString("err"));
            }
            finally
            {
                gate.Dispose();
            }
        }

        [Fact]
        public void UnknownBlockedAndSessionlessCommandsAreRefused()
        {
            string session = TestEnv.Login();
            Assert.Equal(CodeDef.Command_Unknown, TestEnv.Cmd(session, "NO_SUCH_COMMAND").QueryString("err"));
            Assert.Equal(CodeDef.Session_Invalid, TestEnv.Cmd("nosession", "THEME_SET_NEW").QueryString("err"));

            CommandComponent commands = SingleComponent<CommandComponent>.Instance;
            commands.Disable(2202);
            try
            {
                Assert.Equal("MAIL_LIST", commands.GetName(2202));
                Assert.Equal(CodeDef.Command_Disabled, TestEnv.Cmd(session, "MAIL_LIST").QueryString("err"));
            }
            finally
            {
                commands.Restore(2202);
            }
            Assert.NotEqual(CodeDef.Command_Disabled, TestEnv.Cmd(session, "MAIL_LIST").QueryString("err"));
        }

        [Fact]
        public void HornsReachLoggedInClientsAndAKickedClientIsToldWhy()
        {
            string session = TestEnv.Login();
            Role role = TestEnv.RoleOf(session);
            SingleComponent<PlayerComponent>.Instance.ServerHorn(0, new object[] { "hello" });
            DData[] pushed = TestEnv.Post("/push", new DData("session", session)).QueryDataArray("push");
            Assert.Contains(pushed, m => m.QueryInt("horn") == 0 && ((object[])m.Query("args"))[0].Equals("hello"));
            Assert.Empty(TestEnv.Post("/push", new DData("session", session)).QueryDataArray("push"));

            TestEnv.Run(SingleComponent<LoginComponent>.Instance.Kickout(role.ActorId, "maintenance"));
            Assert.Null(SingleComponent<PlayerComponent>.Instance.Get(role.Id));
            DData kicked = TestEnv.Cmd(session, "MAIL_LIST");
            Assert.Equal(CodeDef.Session_Kicked, kicked.QueryString("err"));
            Assert.Equal("maintenance", kicked.QueryString("prompt"));
            Assert.Equal(CodeDef.Session_Invalid, TestEnv.Post("/push", new DData("session", session)).QueryString("err"));
        }

        [Fact]
        public void EnteringTheWorldGivesTheOpenThemesAndKeepsThemWithTheRole()
        {
            TestEnv.SetGameNow("2026-12-03 12:00:00");
            string session = TestEnv.Login();
            Role role = TestEnv.RoleOf(session);
            Assert.Equal(new[] { 701, 702, 703, 704 }, role.Themes.Keys.OrderBy(k => k));
            Assert.True(role.GetTheme(701).IsOpening());
            role.GetTheme(701).ProgValue = 7;
            TestEnv.Run(SingleComponent<PlayerComponent>.Instance.Unload(role.Id));
            Player loaded = TestEnv.Run(SingleComponent<PlayerComponent>.Instance.GetOrLoad(role.Id));
            Assert.Equal(7, loaded.Role.GetTheme(701).ProgValue);
            Assert.IsType<ThemeWishDraw>(loaded.Role.GetTheme(701));

            // Once they have ended, the next login drops them.
            TestEnv.SetGameNow("2026-12-20 12:00:00");
            EnterWorld_Theme.Refresh(loaded.Role);
            Assert.DoesNotContain(loaded.Role.Themes.Keys, k => k >= 701 && k <= 704);
        }
    }
}

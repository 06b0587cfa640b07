/*
 * Checks the gate end to end: HTTP login through a started GateComponent, the sessions it hands
 * out, and the themes a role gets on entering the world. The constructor prepares the gate
 * environment before each test. PostHttp is a synchronous helper that pumps the test loop until
 * the gate has answered. Every login test disposes the gate it started, in a finally block, so the
 * port is let go even when an assert fails.
 */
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

        /// <summary>
        /// Posts a JSON body to the gate on the given port and returns the response text; blocks
        /// until both the send and the body read complete.
        /// </summary>
        private static string PostHttp(int port, string path, string body)
        {
            using var client = new HttpClient();
            var task = client.PostAsync($"http://127.0.0.1:{port}{path}", new StringContent(body, Encoding.UTF8, "application/json"));
            // The gate is served by the same loop the test pumps, so waiting on the task without
            // pumping would never let the request be handled.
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
                // A fresh account name per run, so the first login always registers rather than
                // signing in.
                string account = "gate" + Guid.NewGuid().ToString("N");
                var first = Serializer.JsonText.Deserialize<DData>(PostHttp(port, "/login", $"{{\"account\":\"{account}\",\"password\":\"pw1\"}}"));
                Assert.True(first.QueryString("session") != null, first.ToString());
                string guid = first.QueryString("guid");
                // The first login both registers the account and writes its Profile under the
                // returned guid in Redis.
                Assert.NotNull(TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(guid, "Profile"))));

                // A second login with the same password signs in to the same guid. It records the
                // caller's IP on the profile and issues a new session, and the earlier session
                // stops resolving.
                var again = Serializer.JsonText.Deserialize<DData>(PostHttp(port, "/login", $"{{\"account\":\"{account}\",\"password\":\"pw1\"}}"));
                Assert.Equal(guid, again.QueryString("guid"));
                Assert.Equal("127.0.0.1", SingleComponent<PlayerSessionComponent>.Instance.Get(again.QueryString("session")).Player.Role.Profile.Ip);
                Assert.NotEqual(first.QueryString("session"), again.QueryString("session"));
                Assert.Null(SingleComponent<PlayerSessionComponent>.Instance.Get(first.QueryString("session")));

                // A known account with a different password is not re-registered; the gate answers
                // with the password error code.
                var wrong = Serializer.JsonText.Deserialize<DData>(PostHttp(port, "/login", $"{{\"account\":\"{account}\",\"password\":\"pw2\"}}"));
                Assert.Equal(CodeDef.Account_Password_Error, wrong.QueryString("err"));
            }
            finally
            {
                gate.Dispose();
            }
        }

        [Fact]
        public void EnteringTheWorldGivesTheOpenThemesAndKeepsThemWithTheRole()
        {
            // At this game time exactly themes 701 to 704 are open, so entering the world hands
            // all four to the role.
            TestEnv.SetGameNow("2026-12-03 12:00:00");
            string session = TestEnv.Login();
            Role role = TestEnv.RoleOf(session);
            Assert.Equal(new[] { 701, 702, 703, 704 }, role.Themes.Keys.OrderBy(k => k));
            Assert.True(role.GetTheme(701).IsOpening());
            role.GetTheme(701).ProgValue = 7;
            // Unloading and loading again goes through storage: the progress of 7 and the concrete
            // ThemeWishDraw type both have to survive the round trip.
            TestEnv.Run(SingleComponent<PlayerComponent>.Instance.Unload(role.Id));
            Player loaded = TestEnv.Run(SingleComponent<PlayerComponent>.Instance.GetOrLoad(role.Id));
            Assert.Equal(7, loaded.Role.GetTheme(701).ProgValue);
            Assert.IsType<ThemeWishDraw>(loaded.Role.GetTheme(701));

            // Once they have ended, the next login drops them.
            TestEnv.SetGameNow("2026-12-20 12:00:00");
            // Refresh is what a login runs; with the clock past their end it removes every ended
            // theme from the role.
            EnterWorld_Theme.Refresh(loaded.Role);
            Assert.DoesNotContain(loaded.Role.Themes.Keys, k => k >= 701 && k <= 704);
        }
    }
}

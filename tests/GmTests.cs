/*
 * Runs the GM commands of a single process as console lines through TestEnv.Gm and checks their
 * printed text, from server state and reloads to per-role fixes, mail, chat, Redis keys and log
 * files. All tests share one process, so tests that change a singleton such as
 * ServerStateComponent, VersionComponent, WhiteListComponent or the chat channels put it back in a
 * finally block or with a later command. As runs one line under another AppType to check each
 * command's server-type guard. TestEnv.Pump gives queued saves and sends time to land before
 * Redis, Mongo or a mailbox is read.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The GM commands of ReplCommandProvider.cs and .FixesAndLogs.cs typed at the console, by job.
    /// </summary>
    public class GmTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestEnv.Console runs before each one.
        /// </summary>
        public GmTests()
        {
            TestEnv.Console();
        }

        private static string Gm(string line) => TestEnv.Gm(line);

        /// <summary>
        /// The line run on a server of a single role (the guards refuse the others), then the
        /// process's own roles again.
        /// </summary>
        internal static string As(AppType type, string line)
        {
            // The process's own AppType is saved first and restored in finally, so a command that
            // throws still leaves the process with its roles.
            AppType own = App.Config.Options.AppType;
            App.Config.Options.AppType = type;
            try
            {
                return TestEnv.Gm(line);
            }
            finally
            {
                App.Config.Options.AppType = own;
            }
        }

        /// <summary>
        /// The prefix that the chat, Redis-key and battle-log commands put before their replies:
        /// app name and dist id in brackets.
        /// </summary>
        private static string Head => $"[{App.Name}-{App.DistId}]";

        /// <summary>
        /// B64 and Unb64 convert through UTF-8, matching the Base64 the log commands use for file
        /// names, lines and cursors.
        /// </summary>
        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string Unb64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

        /// <summary>
        /// A new id from IdGenerater in its UID form, so it belongs to no existing role.
        /// </summary>
        private static string NewGuid() => IdGenerater.GenerateId().UID();

        /// <summary>
        /// Sets Ready after a 300 ms timer. It is started as a coroutine, so gm.Open has a state
        /// change to wait for.
        /// </summary>
        private static async ETVoid ReadyLater(ServerStateComponent state)
        {
            await TimerComponent.Instance.WaitAsync(300);
            state.State = ServerState.Ready;
        }

        [Fact]
        public void ServerStateReloadMergeAndShutdown()
        {
            ServerStateComponent state = ServerStateComponent.Instance;
            // Ready prints the server name and the new state after @@.
            Assert.Equal($"服务器[{App.Name}]状态@@Ready(2)", Gm("gm.Ready"));
            Assert.Equal("Ready(2)", Gm("gm.GetState"));
            // The snapshot is one bar-separated line holding the state, the current time and the
            // open time. A Manager prints an empty open time.
            Assert.Matches(@"^ServerSnapshot\|State=Ready\(2\)\|Time=\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\|OpenTime=20260101000000$", Gm("gm.GetSnapshot"));
            Assert.EndsWith("|OpenTime=", As(AppType.Manager, "gm.GetSnapshot"));
            // Open waits while the server is not ready or open.
            state.State = ServerState.Closed;
            // Open prints one wait line showing Closed(4) and a count of 1, then Open once
            // ReadyLater sets Ready.
            ReadyLater(state).Coroutine();
            Assert.Equal($"等待服务器[{App.Name}@Closed(4)]就绪1\n服务器[{App.Name}]状态@@Open(1)", Gm("gm.Open"));

            // The version config is emptied first, so reading 1.0.0 back proves Reload loaded it
            // again, and the state stays Open.
            VersionComponent.Instance.Config = new DData();
            Assert.Equal("", Gm("gm.Reload"));
            Assert.Equal("1.0.0", VersionComponent.Instance.Config.QueryString("Version"));
            Assert.Equal("Open(1)", Gm("gm.GetState"));

            // LastOpenTime is saved before the merge and put back after it, so other tests see the
            // zone's original value.
            long lastOpen = GameWorld.I.Zone.LastOpenTime;
            Assert.Equal($"战区 [{App.Config.CrossServer.Id}] 开始执行合并操作\n战区 [{App.Config.CrossServer.Id}] 结束执行合并操作", Gm("gm.MergeZone"));
            Assert.Contains(App.DistId, ZoneMergeComponent.Instance.Dists);
            GameWorld.I.Zone.LastOpenTime = lastOpen;

            // Level 4 is set only in memory. Finding it in Redis after Shutdown shows the shutdown
            // saved the online role, and the session is then answered as kicked.
            string session = TestEnv.Login();
            Role role = TestEnv.RoleOf(session);
            role.Figure.Level = 4;
            try
            {
                Assert.Equal("", Gm("gm.Shutdown"));
                Assert.True(state.Stopped);
                Assert.Equal(CodeDef.Session_Kicked, ThemeTests.Err(TestEnv.Cmd(session, "THEME_SET_NEW")));
                Assert.Contains("\"Level\":4", TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(role.Guid, "Figure"))));
            }
            finally
            {
                // Stopped and State are shared by all tests, so they are reset even when an assert
                // fails.
                state.Stopped = false;
                state.State = ServerState.Open;
            }
        }

        [Fact]
        public void ConfigClusterAndVersionReload()
        {
            // The old MailConfigCategory is kept to show that ReloadConfig builds a new instance.
            // Gift codes are cleared to show that it loads them again.
            MailConfigCategory mails = MailConfigCategory.Instance;
            GiftCodeComponent.Instance.Codes.Clear();
            VersionComponent.Instance.Config = new DData();
            Assert.Equal("", Gm("gm.ReloadConfig"));
            Assert.NotSame(mails, MailConfigCategory.Instance);
            Assert.True(GiftCodeComponent.Instance.Codes.ContainsKey("WELCOME2026"));
            Assert.Equal("{\"Version\":\"1.0.0\",\"MinVersion\":\"1.0.0\"}", Gm("gm.GetVersion"));
            // Gift codes are a gate's: a game server leaves them.
            GiftCodeComponent.Instance.Codes.Clear();
            // Under a Game AppType the codes stay empty. The plain reload after it restores them
            // for the other tests.
            As(AppType.Game, "gm.ReloadConfig");
            Assert.Empty(GiftCodeComponent.Instance.Codes);
            Gm("gm.ReloadConfig");

            // Both commands reload the version config, each checked from an emptied config.
            foreach (string line in new[] { "gm.SetVersion", "gm.ReloadVersion" })
            {
                VersionComponent.Instance.Config = new DData();
                Assert.Equal("", Gm(line));
                Assert.Equal("1.0.0", VersionComponent.Instance.Config.QueryString("Version"));
            }
            // The cluster is checked by reference, since ReloadCluster replaces the object.
            ClusterConfig cluster = ServerConfigComponent.Instance.Cluster;
            Assert.Equal("", Gm("gm.ReloadCluster"));
            Assert.NotSame(cluster, ServerConfigComponent.Instance.Cluster);
        }

        [Fact]
        public void WhiteAndBlackListsOfThisServer()
        {
            // An IP added only in memory is dropped once SetWhitelist reloads the lists.
            // GetWhiteIps joins the IPs with commas.
            WhiteListComponent.Instance.WhiteIps.Add("10.0.0.9");
            Assert.Equal("10.0.0.9,127.0.0.1", Gm("gm.GetWhiteIps"));
            Assert.Equal("", Gm("gm.SetWhitelist"));
            Assert.Equal("127.0.0.1", Gm("gm.GetWhiteIps"));
            Assert.StartsWith("{\"WhiteIps\":[\"127.0.0.1\"],\"BlackIps\":[],\"WhiteUsers\":[\"gm\"]", Gm("gm.GetWhitelist"));
            Assert.Equal("gm", Gm("gm.GetWhiteUsers"));
            // All three black lists are empty, so their replies joined with newlines give just two
            // newlines.
            Assert.Equal("\n\n", string.Join("\n", Gm("gm.GetBlackIps"), Gm("gm.GetBlackUsers"), Gm("gm.GetBlackChats")));
            // Without the lists, the getters answer null.
            WhiteListComponent.Instance.Dispose();
            try
            {
                // With no component, SetWhitelist still prints nothing. The finally block loads a
                // new component so later tests have the lists.
                Assert.Equal("null", Gm("gm.GetWhiteIps"));
                Assert.Equal("", Gm("gm.SetWhitelist"));
            }
            finally
            {
                new WhiteListComponent().Load();
            }
        }

        [Fact]
        public void TimeHelpersUseTheGameClock()
        {
            // Only the first 16 characters, up to the minute, are compared, so the seconds moving
            // between the two reads don't matter.
            Assert.Equal(DateMgr.Game.GetFormatTime("yyyy-MM-dd HH:mm"), Gm("gm.Now").Substring(0, 16));
            long time = DateMgr.Game.GetTime("2024-01-02 03:04:05");
            // Time converts both ways: a 14-digit string gives the game time number, and a number
            // gives the default text or the format passed. A string in another layout throws
            // FormatException.
            Assert.Equal(time.ToString(), Gm("gm.Time \"20240102030405\""));
            Assert.Equal("2024-01-02 03:04:05", Gm($"gm.Time {time}"));
            Assert.Equal("0102", Gm($"gm.Time {time} \"MMdd\""));
            Assert.StartsWith("FormatException", Gm("gm.Time \"2024-01-02\""));
        }

        [Fact]
        public void CoroutineLocksAreShownAndReleased()
        {
            string guid = NewGuid();
            // The Player total is read first because other locks may be held, and the two waits
            // below add 2 to it.
            int players = CoroutineLockComponent.Instance.Get(CoroutineLockType.Player).Total;
            using CoroutineLock stuck = TestEnv.Run(CoroutineLockComponent.Instance.Wait(CoroutineLockType.Player, guid.UID(), "Stuck"));
            ETTask<CoroutineLock> next = CoroutineLockComponent.Instance.Wait(CoroutineLockType.Player, guid.UID(), "Next");
            // Top prints the totals of four lock types joined by ||.
            Assert.Matches($@"^DB:\d+ \|\| Account:\d+ \|\| Login:\d+ \|\| Player:{players + 2}$", Gm("gm.Top"));
            Assert.Equal($"玩家({guid})当前执行操作为：Stuck", Gm($"gm.PeekPlayerLock \"{guid}\""));
            Assert.Equal($"玩家({guid})操作队列为：\nStuck\nNext", Gm($"gm.ListPlayerLock \"{guid}\""));
            // Release wakes the queue so the pending wait completes. The lock it was granted must
            // still be disposed, after which the queue is empty and a second release prints
            // nothing.
            Assert.Equal($"玩家({guid})操作队列已唤醒", Gm($"gm.ReleasePlayerLock \"{guid}\""));
            Assert.True(next.IsCompleted);
            next.GetResult().Dispose();
            Assert.Equal($"玩家({guid})操作队列为空", Gm($"gm.ListPlayerLock \"{guid}\""));
            Assert.Equal("", Gm($"gm.ReleasePlayerLock \"{guid}\""));

            string account = "gmlock" + Guid.NewGuid().ToString("N");
            // The login task is not awaited yet, so its lock named Login(account) can be seen.
            // Once TestEnv.Run finishes the login, the queue is empty.
            var login = RoleSystem.Login(account, "pw");
            Assert.Equal($"玩家({account})当前执行登录为：Login({account})", Gm($"gm.PeekLoginLock \"{account}\""));
            Assert.Equal($"玩家({account})登录队列为：\nLogin({account})", Gm($"gm.ListLoginLock \"{account}\""));
            TestEnv.Run(login);
            Assert.Equal($"玩家({account})登录队列为空", Gm($"gm.PeekLoginLock \"{account}\""));
            Assert.Equal("", Gm($"gm.ReleaseLoginLock \"{account}\""));
        }

        [Fact]
        public void PopulationSessionsKickoutsAndHorns()
        {
            // The count is compared by difference, because other tests register too.
            int registered = int.Parse(Gm("gm.GetGameRegistered"));
            string account = "gmip" + Guid.NewGuid().ToString("N");
            // Logging in through the gate handler with a given address puts that IP and endpoint
            // into the Detail line.
            DData login = Serializer.JsonText.Deserialize<DData>(TestEnv.Run(GateComponentSystem.Handle("/login", $"{{\"account\":\"{account}\",\"password\":\"pw\"}}", "10.0.0.7:5555")));
            string session = login.QueryString("session"), guid = login.QueryString("guid");
            string other = TestEnv.Login();
            Assert.Equal(registered + 2, int.Parse(Gm("gm.GetGameRegistered")));
            // Total prints session count over player count for this dist.
            string total = $"游戏服[{App.DistId}]当前用户：{PlayerSessionComponent.Instance.Count}/{PlayerComponent.Instance.Count}";
            Assert.Equal(total, Gm("gm.Total"));
            Assert.StartsWith(total + "\n", Gm("gm.Detail"));
            Assert.Contains($"\n[{guid}-{login.QueryString("name")}-10.0.0.7-10.0.0.7:5555-active:True]", Gm("gm.Detail"));
            Assert.Equal("20260101000000", Gm("gm.GetOpenTime"));

            Assert.Equal("", Gm("gm.Horn \"hello\""));
            // The horn reaches the session's push queue as horn 0 with the text as its argument.
            Assert.Equal("[{\"horn\":0,\"args\":[\"hello\"]}]", Serializer.JsonText.Serialize(TestEnv.Post("/push", new DData("session", session)).Query("push")));
            // A kicked session gets the reason as the prompt of its next command. An unknown guid
            // prints nothing, and Kickout with no guid kicks every session, as other's error
            // shows.
            Assert.Equal("", Gm($"gm.Kickout \"{guid}\" \"bye\""));
            Assert.Equal("bye", TestEnv.Cmd(session, "THEME_SET_NEW").QueryString("prompt"));
            Assert.Equal("", Gm($"gm.Kickout \"{NewGuid()}\" \"nobody\""));
            Assert.Equal("", Gm("gm.Kickout"));
            Assert.Equal(CodeDef.Session_Kicked, ThemeTests.Err(TestEnv.Cmd(other, "THEME_SET_NEW")));
            Assert.Equal("InvalidOperationException: GameServer", As(AppType.Manager, "gm.Total"));
        }

        [Fact]
        public void ClientCommandsAreBlockedAndRestored()
        {
            string session = TestEnv.Login();
            // DisableMail blocks the four mail commands and prints a line for each. A blocked
            // command answers Command_Disabled until it is enabled again.
            Assert.Equal("指令(MAIL_LIST)已屏蔽\n指令(MAIL_READ)已屏蔽\n指令(MAIL_REWARD)已屏蔽\n指令(MAIL_DELETE)已屏蔽", Gm("gm.DisableMail"));
            Assert.Equal(CodeDef.Command_Disabled, ThemeTests.Err(TestEnv.Cmd(session, "MAIL_DELETE")));
            Assert.Equal("指令(MAIL_LIST)已启用\n指令(MAIL_READ)已启用\n指令(MAIL_REWARD)已启用\n指令(MAIL_DELETE)已启用", Gm("gm.EnableMail"));
            Assert.NotEqual(CodeDef.Command_Disabled, ThemeTests.Err(TestEnv.Cmd(session, "MAIL_DELETE")));
            // Single commands are given by numeric id, and 3017 prints as THEME_SET_NEW.
            Assert.Equal("指令(THEME_SET_NEW)已屏蔽", Gm("gm.Disable 3017"));
            Assert.Equal(CodeDef.Command_Disabled, ThemeTests.Err(TestEnv.Cmd(session, "THEME_SET_NEW")));
            Assert.Equal("指令(THEME_SET_NEW)已启用", Gm("gm.Enable 3017"));
            // An id of no command is named by its number.
            Assert.Equal("指令(65000)已屏蔽", Gm("gm.Disable 65000"));
            Assert.Equal("指令(65000)已启用", Gm("gm.Enable 65000"));
        }

        [Fact]
        public void NamesBothWays()
        {
            Role role = TestEnv.RoleOf(TestEnv.Login());
            Assert.Equal(role.Name, Gm($"gm.GetNameByGuid \"{role.Guid}\""));
            Assert.Equal(role.Guid, Gm($"gm.GetGuidByName \"{role.Name}\""));
            // An unknown name prints null.
            Assert.Equal("null", Gm($"gm.GetGuidByName \"nobody{Guid.NewGuid():N}\""));
        }

        [Fact]
        public void RolesAreExportedAndImportedByFileAndCos()
        {
            // Game time is set to ThemeTests.Now before the roles are made.
            TestEnv.SetGameNow(ThemeTests.Now);
            string to = TestEnv.Login();
            Role from = TestEnv.RoleOf(TestEnv.Login()), target = TestEnv.RoleOf(to);
            from.Figure.Level = 9;
            // ExportRole prints the file path after a fixed prefix. The path is cut from the reply
            // and the file is read to check the level.
            string printed = Gm($"gm.ExportRole \"{from.Guid}\"");
            string prefix = $"Success export role({from.Guid}) data to ";
            Assert.StartsWith(prefix, printed);
            string file = printed.Substring(prefix.Length);
            Assert.Equal(9, Serializer.JsonText.Deserialize<DData>(File.ReadAllText(file)).QueryData("Figure").QueryInt("Level"));
            Assert.StartsWith(prefix, Gm($"gm.ExportRoleByName \"{from.Name}\""));
            // ImportRole overwrites target with the file, so target, loaded again, has level 9.
            Assert.Equal($"Success import role({target.Guid}) data from {file}", Gm($"gm.ImportRole \"{target.Guid}\" \"{file}\""));
            Assert.Equal(9, TestEnv.Run(PlayerComponent.Instance.GetOrLoad(target.Id)).Role.Figure.Level);
            // A theme comes back as its own class.
            Assert.IsType<ThemeHeroDraw>(TestEnv.Run(PlayerComponent.Instance.GetOrLoad(target.Id)).Role.Themes[805]);

            from.Figure.Level = 11;
            // The Cos pair keeps data at role/{guid}.json. Importing into an online role kicks it
            // with the given reason, which comes back as its prompt.
            string login = TestEnv.Login("gmcos");
            Role online = TestEnv.RoleOf(login);
            Assert.Equal($"Success export role({from.Guid}) data to cos role/{from.Guid}.json", Gm($"gm.ExportRoleCos \"{from.Guid}\""));
            Assert.Equal($"Success import role({online.Guid}) data from role/{from.Guid}.json", Gm($"gm.ImportRoleCos \"{online.Guid}\" \"{from.Guid}\" \"moved\""));
            Assert.Equal("moved", TestEnv.Cmd(login, "THEME_SET_NEW").QueryString("prompt"));
            Assert.Equal(11, TestEnv.Run(PlayerComponent.Instance.GetOrLoad(online.Id)).Role.Figure.Level);

            string nobody = NewGuid();
            // Failures are printed as text, naming the guid, the name, the file or the missing
            // object.
            Assert.Equal($"Can't find player of {nobody}", Gm($"gm.ExportRole \"{nobody}\""));
            Assert.Equal("Can't find player of name nobody", Gm("gm.ExportRoleByName \"nobody\""));
            Assert.Equal("Can't find file nofile", Gm($"gm.ImportRole \"{target.Guid}\" \"nofile\""));
            Assert.Equal($"Can't find role/{nobody}.json in cos", Gm($"gm.ImportRoleCos \"{target.Guid}\" \"{nobody}\""));
        }

        [Fact]
        public void SingleRoleFixes()
        {
            string session = TestEnv.Login();
            Role role = TestEnv.RoleOf(session);
            string tag = $"[{App.Name}-{role.Name}-{role.Guid}]";
            // DebugHeroAttrPower refuses to run unless SERVERDEBUG is defined.
            Assert.Equal("DebugHeroAttrPower requires SERVERDEBUG.", Gm($"gm.DebugHeroAttrPower \"{role.Guid}\" 1"));
            // ResetPlayerLevel prints the old and new levels. A level of 0 is refused and the role
            // is left at 7.
            Assert.Equal($"{tag} 登记修改 1 -> 7", Gm($"gm.ResetPlayerLevel \"{role.Guid}\" 7"));
            Assert.Equal(7, role.Figure.Level);
            Assert.Equal($"{tag} 等级不能小于0 0", Gm($"gm.ResetPlayerLevel \"{role.Guid}\" 0"));
            string nobody = NewGuid();
            Assert.Equal($"Can't find player of {nobody}", Gm($"gm.ResetPlayerLevel \"{nobody}\" 3"));
            // An offline role is loaded for the fix, and the fix is kept.
            string offline = TestEnv.Run(RoleSystem.RegisterAccount("gmoff" + Guid.NewGuid().ToString("N"), "pw"));
            // The new level is found in Redis for the role that was offline.
            Assert.EndsWith("登记修改 1 -> 5", Gm($"gm.ResetPlayerLevel \"{offline}\" 5"));
            Assert.Contains("\"Level\":5", TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(offline, "Figure"))));

            // A given name must match the role. An empty name skips the check, so 5 plus 2 gives 7
            // after Pump lets the changes apply.
            Assert.Equal($"The name of {role.Guid}/{role.Name} not match the target Bob", Gm($"gm.AddFakeMoney \"{role.Guid}\" 5 \"Bob\""));
            Assert.Equal("success", Gm($"gm.AddFakeMoney \"{role.Guid}\" 5 \"{role.Name}\""));
            Assert.Equal("success", Gm($"gm.AddFakeMoney \"{role.Guid}\" 2 \"\""));
            TestEnv.Pump(100);
            Assert.Equal(7, role.Profile.FakeMoney);

            string account = "gmmove" + Guid.NewGuid().ToString("N");
            // After the transfer, logging in to the new account with pw reaches the same guid.
            // Moving to that account again fails with Account_Exists.
            Assert.Equal($"{tag} 角色成功转移至账号 {account}", Gm($"gm.TransferUser \"{role.Guid}\" \"{account}\""));
            Assert.Equal(role.Guid, TestEnv.Post("/login", new DData("account", account, "password", "pw")).QueryString("guid"));
            Assert.Equal($"{tag} 角色转移至账号 {account} 失败: {CodeDef.Account_Exists}", Gm($"gm.TransferUser \"{role.Guid}\" \"{account}\""));
        }

        [Fact]
        public void LocalAndSystemMail()
        {
            string guid = TestEnv.RoleOf(TestEnv.Login()).Guid;
            string box = $"[{App.Name}-{App.DistId}-{guid}]";
            // SendMail takes a mail config id, and an unknown id prints an error naming it.
            Assert.Equal("发送成功", Gm($"gm.SendMail \"{guid}\" 1"));
            Assert.Equal("没有编号为99的MailConfig配置", Gm($"gm.SendMail [\"{guid}\"] 99"));
            Gm($"gm.SendPersonal \"{guid}\" \"pt\" \"pc\" [1002,3]");
            Gm($"gm.SendPersonal [\"{guid}\"] \"pt2\" \"pc2\"");
            // Pump lets the queued sends land before the mailbox is read.
            TestEnv.Pump(100);
            string read = Gm($"gm.ReadMail \"{guid}\"");
            // ReadMail prints a range header, then index=> JSON for each mail, numbered 1 to 3
            // here.
            Assert.StartsWith($"{box} 读取邮件数据(0-3)：\n1=> {{\"title\":\"维护补偿\",", read);
            Assert.Contains("\n2=> {\"title\":\"pt\",\"content\":\"pc\",\"type\":9,\"sender\":\"管理员\",\"attach\":[{\"id\":1002,\"num\":3}]", read);
            Assert.Contains("\n3=> {\"title\":\"pt2\"", read);
            Assert.Equal($"{box} 删除邮件数据(1)", Gm($"gm.DeleteMail \"{guid}\" \"1\""));
            Assert.Equal($"{box} 删除标题为 pt2 的邮件数据，共1封", Gm($"gm.DeleteMailByTitle \"{guid}\" \"pt2\""));
            // After mail 1 and pt2 are deleted only mail 2 is left. Reading from 1 reprints its
            // line, cut from the first read.
            Assert.Equal($"{box} 读取邮件数据(1-3)：\n2=> {read.Split('\n')[2].Substring(4)}", Gm($"gm.ReadMail \"{guid}\" 1"));
            // A list delete echoes the ids it was given, 9 included.
            Assert.Equal($"{box} 删除邮件数据(2,9)", Gm($"gm.DeleteMail \"{guid}\" [\"2\",\"9\"]"));
            Gm($"gm.SendMail [\"{guid}\"] 2");
            TestEnv.Pump(100);
            Assert.Equal($"{box} 清除邮件数据", Gm($"gm.ClearMail \"{guid}\""));
            // After the clear the header ends at 4: three mails plus the one just sent, so indexes
            // keep counting past deleted mails.
            Assert.Equal($"{box} 读取邮件数据(0-4)：", Gm($"gm.ReadMail \"{guid}\""));

            string sys = $"[{App.Name}-{App.DistId}-sysrole]";
            // Without a guid, SendMail goes to the system mailbox. Its last index is taken from
            // the header to find the new mail.
            Assert.Equal("发送成功", Gm("gm.SendMail 2"));
            TestEnv.Pump(100);
            string index = Regex.Match(Gm("gm.ReadSystemMail"), @"\(0-(\d+)\)").Groups[1].Value;
            // Reading from index minus one returns only the newest mail.
            Assert.StartsWith($"{sys} 读取邮件数据({int.Parse(index) - 1}-{index})：\n{index}=> {{\"title\":\"开服庆典\"", Gm($"gm.ReadSystemMail {int.Parse(index) - 1}"));
            Assert.Equal($"{sys} 删除邮件数据({index})", Gm($"gm.DeleteSystemMail \"{index}\""));
            string title = "gm" + Guid.NewGuid().ToString("N");
            Gm($"gm.SendEveryone \"{title}\" \"ec\" [1002,1]");
            TestEnv.Pump(100);
            // SendEveryone stores a system mail with the admin as sender, marked keep and created.
            Assert.Contains($"=> {{\"title\":\"{title}\",\"content\":\"ec\",\"type\":9,\"sender\":\"管理员\",\"attach\":[{{\"id\":1002,\"num\":1}}]", Gm($"gm.ReadSystemMail {index}"));
            Assert.Contains("\"keep\":true,\"created\":true", Gm($"gm.ReadSystemMail {index}"));
            Assert.Equal($"{sys} 删除标题为 {title} 的邮件数据，共1封", Gm($"gm.DeleteSystemMailByTitle \"{title}\""));
        }

        [Fact]
        public void ChatIsCleared()
        {
            // Channels are cleared so only the three seeded messages exist. ClearChatRole removes
            // a's messages from every channel.
            ChatComponent chat = ChatComponent.Instance;
            chat.Channels.Clear();
            chat.Add(1, 1, "a", "hi");
            chat.Add(1, 2, "b", "yo");
            chat.Add(2, 1, "a", "x");
            Assert.Equal($"{Head} 清空指定玩家a的聊天数据", Gm("gm.ClearChatRole \"a\""));
            Assert.Equal(new[] { "yo" }, chat.Channels[1].ConvertAll(m => m.Content));
            Assert.Empty(chat.Channels[2]);
            // Clearing a type in channel 9, which holds nothing, prints the same message as a real
            // clear.
            Assert.Equal($"{Head} 清空聊天频道[9-2]数据", Gm("gm.ClearChatType 9 2"));
            Assert.Equal($"{Head} 清空聊天频道[1-2]数据", Gm("gm.ClearChatType 1 2"));
            Assert.Empty(chat.Channels[1]);
            // ClearChatChannel removes the channel's key, while ClearChatType only emptied its
            // list.
            Assert.Equal($"{Head} 清空聊天频道[1]数据", Gm("gm.ClearChatChannel 1"));
            Assert.False(chat.Channels.ContainsKey(1));
            Assert.Equal($"{Head} 清空所有聊天数据", Gm("gm.ClearChat"));
            Assert.Empty(chat.Channels);
        }

        [Fact]
        public void RoleAndLegionKeysAreRemovedFromRedis()
        {
            string guid = TestEnv.RoleOf(TestEnv.Login()).Guid, key = "gm" + Guid.NewGuid().ToString("N");
            TestEnv.Run(Redis.USER.SetAsync(RedisConst.GenerateKey(guid, key), "1"));
            // The first removal succeeds. The second fails because the key is gone.
            Assert.Equal($"{Head} 删除玩家数据 {guid}:{key} 成功", Gm($"gm.RemoveRoleKey \"{guid}\" \"{key}\""));
            Assert.Equal($"{Head} 删除玩家数据 {guid}:{key} 失败", Gm($"gm.RemoveRoleKey \"{guid}\" \"{key}\""));
            TestEnv.Run(Redis.USER.SetAsync(RedisConst.GenerateKey(guid, key), "1"));
            // RemoveAllRoleKey scans every role and reports removed keys over roles scanned, here
            // 1.
            Assert.Matches($@"^\[.*\] 开始删除所有玩家的 {{guid}}:{key} 数据\n\[.*\] 完成删除所有玩家的 {{guid}}:{key} 数据\(1/\d+\)$", Gm($"gm.RemoveAllRoleKey \"{key}\""));
            Assert.Null(TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(guid, key))));

            string legion = NewGuid();
            // The legion is named first. After the all-legion removal its key is gone, so the
            // single delete fails until the key is set again.
            TestEnv.Run(NameComponent.Instance.SetLegionName(legion, "gm" + legion));
            TestEnv.Run(Redis.COMMON.SetAsync(RedisConst.GenerateKey(legion, key), "1"));
            string removed = Gm($"gm.RemoveAllLegionKey \"{key}\"");
            Assert.Matches($@"^\[.*\] 开始删除所有军团的 {{legionId}}:{key} 数据\n\[.*\] 完成删除所有军团的 {{legionId}}:{key} 数据\(1/\d+\)$", removed);
            Assert.Equal($"{Head} 删除军团数据 {legion}:{key} 失败", Gm($"gm.RemoveLegionKey \"{legion}\" \"{key}\""));
            TestEnv.Run(Redis.COMMON.SetAsync(RedisConst.GenerateKey(legion, key), "1"));
            Assert.Equal($"{Head} 删除军团数据 {legion}:{key} 成功", Gm($"gm.RemoveLegionKey \"{legion}\" \"{key}\""));
        }

        [Fact]
        public void FirstChargeVersionIsSetAndKept()
        {
            // A 14-digit time is parsed into FirstChargeVersion and saved to Redis after Pump. An
            // empty string uses the current game time, checked within five seconds.
            Assert.Equal("", Gm("gm.SetFirstChargeVersion \"20240102030405\""));
            int time = DateMgr.Game.GetTime("2024-01-02 03:04:05");
            Assert.Equal(time, ChargeComponent.Instance.FirstChargeVersion);
            TestEnv.Pump(100);
            Assert.Equal(time.ToString(), TestEnv.Run(Redis.COMMON.GetAsync(ChargeComponent.FirstChargeVersionKey)));
            Gm("gm.SetFirstChargeVersion \"\"");
            Assert.InRange(ChargeComponent.Instance.FirstChargeVersion, DateMgr.Game.Now - 5, DateMgr.Game.Now);
        }

        [Fact]
        public void TestAccountsForTheRankBoardCountOnlyThoseMade()
        {
            Role first = TestEnv.RoleOf(TestEnv.Login()), second = TestEnv.RoleOf(TestEnv.Login());
            // Board 1001 is reset to the two roles with scores 100 and 50.
            TestEnv.Run(Api.Rank.DropAsync(1001, 0));
            TestEnv.Run(Api.Rank.InsertAsync(1001, 0, 0, first.Guid, 100));
            TestEnv.Run(Api.Rank.InsertAsync(1001, 0, 0, second.Guid, 50));
            // top001 is taken; top002 is free again for this run.
            TestEnv.Run(RoleSystem.RegisterAccount("top001", "x"));
            // With top001 taken, only top002 is made, giving 1 of 2. It logs in to the
            // second-ranked role.
            TestEnv.Run(Redis.COMMON.RemoveKeyAsync("account:top002"));
            string made = Gm("gm.CreateTop999");
            // The reply ends with a 32-hex-digit password after a full-width colon, and it is cut
            // at that colon for the login below.
            Assert.Matches("^共生成1/2个账号，密码：[0-9a-f]{32}$", made);
            // The password is made for the run, and only the operator sees it.
            Assert.Null(TestEnv.Post("/login", new DData("account", "top002", "password", "123456")).QueryString("guid"));
            Assert.Equal(second.Guid, TestEnv.Post("/login", new DData("account", "top002", "password", made.Substring(made.IndexOf('：') + 1))).QueryString("guid"));
        }

        [Fact]
        public void BattleLogsArePurgedFromRedisAndMongo()
        {
            BattleLogDataComponent logs = BattleLogDataComponent.Instance;
            // Mongo is cleared first so the count below covers only the two saved logs. With no
            // argument the command clears Redis; false clears Mongo and prints the count, which is
            // 0 on a repeat.
            Gm("gm.ClearBattleLogRecord false");
            logs.Save(NewGuid(), 1, new DData("win", true));
            logs.Save(NewGuid(), 2, new DData("win", false));
            TestEnv.Pump(100);
            Assert.Equal($"{Head} 清空 Redis 战斗记录", Gm("gm.ClearBattleLogRecord"));
            Assert.Empty(TestEnv.Run(Redis.USER.HashGetAllAsync(BattleLogDataComponent.RedisKey)));
            Assert.Equal($"{Head} 清空 Mongo 战斗记录 2 条", Gm("gm.ClearBattleLogRecord false"));
            Assert.Equal($"{Head} 清空 Mongo 战斗记录 0 条", Gm("gm.ClearBattleLogRecord false"));
        }

        [Fact]
        public void LogFilesAreListedTailedAndSearched()
        {
            string word = "gm" + Guid.NewGuid().ToString("N");
            Log.Warning(word + " one");
            Log.Warning(word + " two");
            // The name is built as category, AppType, AppId in four digits and today's date.
            string file = $"Warning-{App.AppType}-{App.AppId:D4}-{DateTime.Now:yyyyMMdd}.log";
            // LogList takes the category in any case, and file names come back in Base64.
            Assert.Matches($@"^TdsLogList\|Category=Warning\|Total=1\|Count=1\|AppType={App.AppType}\|AppId={App.AppId}\nTdsLogFile\|Name={Regex.Escape(B64(file))}\|Length=\d+\|LastWriteUtc=", Gm("gm.LogList \"warning\""));
            // Tailing 5 lines filtered by the word matches both. tail[2] is the last, whose Data
            // is Base64.
            string[] tail = Gm($"gm.LogTail \"Warning\" \"{file}\" 5 \"{word}\"").Split('\n');
            Assert.StartsWith($"TdsLogTail|Category=Warning|File={B64(file)}|Lines=2|Matched=2|", tail[0]);
            Assert.EndsWith(word + " two", Unb64(tail[2].Substring("TdsLogLine|Data=".Length)));

            string end = DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss");
            // Search with an empty start, an end a minute ahead and no cursor, one record per page
            // as Records=1 shows. The decoded NextCursor fetches the second match.
            string[] page = Gm($"gm.LogSearch \"Warning\" [\"{word}\"] \"\" \"{end}\" \"\" 1 0").Split('\n');
            Assert.Contains("|Matches=1|Records=1|", page[0]);
            Assert.EndsWith(word + " one", Unb64(page[1].Substring(page[1].IndexOf("|Data=") + 6)));
            string cursor = Regex.Match(page[0], @"NextCursor=([^|]+)").Groups[1].Value;
            page = Gm($"gm.LogSearch \"Warning\" [\"{word}\"] \"\" \"\" \"{Unb64(cursor)}\" 1 0").Split('\n');
            Assert.EndsWith(word + " two", Unb64(page[1].Substring(page[1].IndexOf("|Data=") + 6)));

            // Bad arguments print the exception type and message: an unknown category, a count of
            // 0, a path instead of a file name, or an empty keyword list.
            Assert.StartsWith("ArgumentException: 日志类别仅支持", Gm("gm.LogList \"Bogus\""));
            Assert.StartsWith("ArgumentOutOfRangeException", Gm("gm.LogList \"Warning\" \"\" 0"));
            Assert.StartsWith("ArgumentException: 日志文件参数只能是文件名", Gm("gm.LogTail \"Warning\" \"../x.log\""));
            Assert.StartsWith("ArgumentException: 日志搜索必须提供1至4个关键词", Gm("gm.LogSearch \"Warning\" []"));
        }
    }
}

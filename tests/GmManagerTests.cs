/*
 * Drives the Manager's GM commands as console lines through TestEnv.Gm and compares each printed
 * reply as exact JSON text, so a change to a reply's field order or spacing fails these tests.
 * Replies that come from the backend are wrapped as {"code":0,"data":...}. Some queries print a
 * bare JSON object, and failures print a code with a detail. Each test makes its own role, name
 * and account ids so that runs don't collide in shared storage. Every test ends by running one
 * command through GmTests.As as a Game server, which the guard refuses with an
 * InvalidOperationException naming ManagerServer.
 */
using System;
using System.IO;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Manager's GM commands (ReplCommandProvider.Manager.cs) typed at the console, by job: the
    /// dists this process manages, and the web admin backend (its stand-in).
    /// </summary>
    public class GmManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestEnv.Console runs before each one.
        /// </summary>
        public GmManagerTests()
        {
            TestEnv.Console();
        }

        private static string Gm(string line) => TestEnv.Gm(line);

        /// <summary>
        /// Builds the success envelope and inserts data unquoted, so callers pass JSON text:
        /// Ok("30") gives {"code":0,"data":30} and a string value needs its own quotes.
        /// </summary>
        private static string Ok(string data) => $"{{\"code\":0,\"data\":{data}}}";

        /// <summary>
        /// The "gm" prefix plus a dashless 32-hex-digit Guid gives an id no earlier run has used,
        /// so each test starts from an empty record.
        /// </summary>
        private static string Fresh() => "gm" + Guid.NewGuid().ToString("N");

        [Fact]
        public void DistLifecycleAndStatus()
        {
            // Ready and Open answer a map from dist id to the state's name with its number in
            // parentheses.
            Assert.Equal(Ok("{\"2\":\"Ready(2)\"}"), Gm("gm.ReadyDist 2"));
            Assert.Equal(Ok("{\"2\":\"Open(1)\"}"), Gm("gm.OpenDist 2"));
            // One dist is answered as an object with dist, state and desc. An array, as on the
            // next line, gives a bare map, and the unknown dist 77 is left out.
            Assert.Equal(Ok("{\"dist\":2,\"state\":1,\"desc\":\"Open(1)\"}"), Gm("gm.GetDistState 2"));
            Assert.Equal("{\"2\":\"Open(1)\"}", Gm("gm.GetDistState [2,77]"));
            Assert.Contains("\"2\":\"Open(1)\"", Gm("gm.GetDistsOfState 1"));
            Assert.DoesNotContain("\"2\"", Gm("gm.GetDistsNonState 1"));
            // The disabled map holds only dist 3 here.
            Assert.Equal("{\"3\":\"S3\"}", Gm("gm.GetDisableDists"));
            Assert.Equal(Ok("{\"2\":\"Open(1)\"}"), Gm("gm.ReloadDist 2"));
            // Dists 1 and 3 are set to states 1 and 2 first, so ReloadAll reports all three dists
            // with those states.
            Gm("gm.SetDistState 1 1");
            Gm("gm.SetDistState 3 2");
            Assert.Equal(Ok("{\"1\":\"Open(1)\",\"2\":\"Open(1)\",\"3\":\"Ready(2)\"}"), Gm("gm.ReloadAll"));
            // An unknown dist is refused with code 2101 and a detail that names it.
            Assert.Equal("{\"code\":2101,\"detail\":\"dist 77\"}", Gm("gm.SetDistState 77 1"));

            // A command that throws marks its dist failed until one passes.
            VersionComponent.Instance.Dispose();
            // With VersionComponent disposed, the reload throws: the reply is code 1008 with a
            // detail keyed by dist, and the exception message appears under dist 1 in both fail
            // lists.
            Assert.StartsWith("{\"code\":1008,\"detail\":{\"1\":", Gm("gm.ReloadDist 1"));
            Assert.StartsWith("{\"1\":\"Object reference", Gm("gm.GetFailDists"));
            Assert.StartsWith("{\"1\":\"Object reference", Gm("gm.GetFailServers"));
            // A newly loaded VersionComponent restores what the reload needs, so the next
            // ReloadDist passes and dist 1 leaves the fail list.
            new VersionComponent().Load();
            Assert.Equal(Ok("{\"1\":\"Open(1)\"}"), Gm("gm.ReloadDist 1"));
            Assert.Equal("{}", Gm("gm.GetFailDists"));

            Assert.Equal(Ok("{\"2\":\"Closed(4)\"}"), Gm("gm.ShutdownDist 2"));
            // ShutdownAll false prints nothing and sets every dist to Closed(4), yet this process
            // is not stopped, as the Stopped check shows.
            Assert.Equal("", Gm("gm.ShutdownAll false"));
            Assert.Equal("{\"1\":\"Closed(4)\",\"2\":\"Closed(4)\",\"3\":\"Closed(4)\"}", Gm("gm.GetDistsOfState 4"));
            Assert.False(ServerStateComponent.Instance.Stopped);
            Gm("gm.OpenDist 1");
            // As swaps AppType for this one call only, and the Manager guard names the server type
            // it requires.
            Assert.Equal("InvalidOperationException: ManagerServer", GmTests.As(AppType.Game, "gm.OpenDist 2"));
        }

        [Fact]
        public void DistSettingsGoToTheWebAdmin()
        {
            // The settings answer with each dist's stored fields, which are matched as substrings
            // because other fields follow them.
            Assert.Contains("\"2\":{\"active\":false", Gm("gm.EnableDist 2 false"));
            Assert.Contains("\"3\":{\"active\":true", Gm("gm.EnableDist [2,3] true"));
            Assert.Contains("\"maxRegister\":500", Gm("gm.SetMaxRegister [2,3] 500"));
            // Settings add up per dist: dist 2 keeps active true from the EnableDist before it,
            // while maxRegister goes from 500 to 800.
            Assert.Contains("\"2\":{\"active\":true,\"maxRegister\":800", Gm("gm.SetMaxRegister 2 800"));
            // SetDistBusy sets priority 1 on every dist it is given.
            Assert.Contains("\"priority\":1}", Gm("gm.SetDistBusy 2"));
            Assert.Contains("\"3\":{\"active\":true,\"maxRegister\":500,\"priority\":1}", Gm("gm.SetDistBusy [2,3]"));
            // SetDistRecommend gives 10 plus the level: 3 gives 13, no level gives 10, and -1
            // gives 0 rather than 9.
            Assert.Contains("\"priority\":13}", Gm("gm.SetDistRecommend 2 3"));
            Assert.Contains("\"priority\":10}", Gm("gm.SetDistRecommend [3]"));
            Assert.Contains("\"priority\":0}", Gm("gm.SetDistRecommend 2 -1"));
            // SetDistPriority stores the value as given.
            Assert.Contains("\"priority\":7}", Gm("gm.SetDistPriority [2] 7"));
            // Battle priority is kept per id, so the reply maps 4 to 5.
            Assert.Contains("\"4\":5", Gm("gm.SetBattlePriority 4 5"));
            // The aging value is echoed back as the data.
            Assert.Equal(Ok("30"), Gm("gm.SetBattlePriorityAging 30"));
            Assert.Equal("InvalidOperationException: ManagerServer", GmTests.As(AppType.Game, "gm.SetDistBusy 2"));
        }

        [Fact]
        public void HornsAndHornTasks()
        {
            // Both horn sends answer with the id of the horn they made.
            Assert.StartsWith("{\"code\":0,\"data\":{\"id\":", Gm("gm.SendDistHorn \"hi\""));
            Assert.StartsWith("{\"code\":0,\"data\":{\"id\":", Gm("gm.SendMaintainHorn \"10:00\""));
            // AddHornTask takes content, a start time, an interval and a last number. The reply's
            // begin is the start time converted by DateMgr.Game.GetTime.
            DData task = Serializer.JsonText.Deserialize<DData>(Gm("gm.AddHornTask \"hi\" \"2024-01-02 03:04:05\" 60 3")).QueryData("data");
            Assert.Equal(DateMgr.Game.GetTime("2024-01-02 03:04:05"), task.QueryInt("begin"));
            Assert.Equal(60, task.QueryInt("interval"));
            // A delete returns the removed task. A second delete of the same id finds nothing and
            // answers 2101 with the task id.
            Assert.Contains("\"content\":\"hi\"", Gm($"gm.DelHornTask {task.QueryLong("id")}"));
            Assert.Equal($"{{\"code\":2101,\"detail\":\"horn task {task.QueryLong("id")}\"}}", Gm($"gm.DelHornTask {task.QueryLong("id")}"));
            task = Serializer.JsonText.Deserialize<DData>(Gm("gm.AddMaintainHornTask \"10:00\" \"2024-01-02 03:04:05\"")).QueryData("data");
            // The maintain form builds its content from a message key with the time after a bar,
            // and it sets interval 600 and limit 6.
            Assert.Equal("$Mail_MainNoticeContent|10:00/600/6", $"{task.QueryString("content")}/{task.QueryInt("interval")}/{task.QueryInt("limit")}");
            Assert.Equal("InvalidOperationException: ManagerServer", GmTests.As(AppType.Game, "gm.SendMaintainHorn \"10:00\""));
        }

        [Fact]
        public void MailToRolesAndDists()
        {
            // The sends below make mails for role (and for other) in the backend.
            string role = Fresh(), other = Fresh();
            // Each line is one argument form that SendRoleMail accepts: a guid or a guid list with
            // a mail config id, a title and content with optional config id, reward pairs and
            // time, or a bulk JSON list with rewards per guid.
            foreach (string line in new[]
            {
                $"\"{role}\" 1", $"[\"{role}\",\"{other}\"] 2", $"\"{role}\" \"t\" \"c\"", $"[\"{role}\"] \"t\" \"c\" 1",
                $"\"{role}\" \"t\" \"c\" [1002,5]", $"[\"{role}\"] \"t\" \"c\" [1002,5]", $"\"{role}\" \"t\" \"c\" \"2024-01-02 03:04:05\" [1002,6]",
                $"[\"{role}\"] \"t\" \"c\" \"\" []",
                $"\"t\" \"c\" \"\" \"[{{\\\"guid\\\":\\\"{role}\\\",\\\"rewards\\\":[{{\\\"itemId\\\":1002,\\\"count\\\":7}}]}}]\"",
            })
            {
                Assert.StartsWith("{\"code\":0", Gm("gm.SendRoleMail " + line));
            }
            // The charge mail is role's tenth mail, and its title and content are checked after
            // the export.
            Assert.StartsWith("{\"code\":0", Gm($"gm.SendRoleChargeMail \"{role}\" \"Ann\" \"\" [1002,8]"));
            // GetRoleFile writes the role's data to App.Options.GetRoleFile(role), which the next
            // line reads.
            Gm($"gm.GetRoleFile \"{role}\"");
            DData[] mails = Serializer.JsonText.Deserialize<DData>(File.ReadAllText(App.Options.GetRoleFile(role))).QueryDataArray("mails");
            // Nine SendRoleMail forms plus the charge mail make ten. mails[6] is the form with an
            // explicit time, mails[8] the bulk entry with count 7, and mails[9] the charge mail.
            Assert.Equal(10, mails.Length);
            Assert.Equal(DateMgr.Game.GetTime("2024-01-02 03:04:05"), mails[6].QueryInt("time"));
            Assert.Equal(7, mails[8].QueryDataArray("attach")[0].QueryInt("num"));
            Assert.Equal("充值到账", mails[9].QueryString("title"));
            Assert.Contains("Ann", mails[9].QueryString("content"));

            // The bulk form checks every entry before it sends any.
            string Bulk(string title, string json) => Gm($"gm.SendRoleMail \"{title}\" \"c\" \"\" \"{json.Replace("\"", "\\\"")}\"");
            // Bulk escapes the quotes so the JSON travels as one quoted argument. Text that isn't
            // JSON fails parsing with 4006, and an empty list answers 5002.
            Assert.StartsWith("{\"code\":4006,\"detail\":\"Unexpected character", Bulk("t", "oops"));
            Assert.Equal("{\"code\":5002,\"detail\":null}", Bulk("t", "[]"));
            // Each bad entry is reported by its index under 4006: #0 has a blank guid and #1 a
            // guid that has no role.
            Assert.Equal("{\"code\":4006,\"detail\":{\"#0\":{\"code\":5001,\"detail\":\"guid为空\"},\"#1\":{\"code\":2105,\"detail\":\"x\"}}}", Bulk("t", "[{\"guid\":\" \"},{\"guid\":\"x\"}]"));
            // Entry #0 is valid yet is not sent, because entry #1 has a zero count. Only the bad
            // entry appears in the detail.
            Assert.Equal("{\"code\":4006,\"detail\":{\"#1\":{\"code\":2107,\"detail\":\"y:{\\\"itemId\\\":1002,\\\"count\\\":0}\"}}}",
                Bulk("t", $"[{{\"guid\":\"{role}\",\"rewards\":[{{\"itemId\":1002,\"count\":1}}]}},{{\"guid\":\"y\",\"rewards\":[{{\"itemId\":1002,\"count\":0}}]}}]"));
            Gm($"gm.GetRoleFile \"{role}\"");
            // Still ten mails, so neither rejected bulk call sent anything.
            Assert.Equal(10, Serializer.JsonText.Deserialize<DData>(File.ReadAllText(App.Options.GetRoleFile(role))).QueryDataArray("mails").Length);

            // Dist mails take a config id, or a title, content and rewards, for no dist, one dist
            // or a list, with an optional time. Each answers with the new mail's id.
            foreach (string line in new[]
            {
                "gm.SendMaintainMail \"10:00\"", "gm.SendMaintainBonus 1", "gm.SendDistMail 1", "gm.SendDistMail 2 1", "gm.SendDistMail [1,2] 1",
                "gm.SendDistMail 2 1 \"2024-01-02 03:04:05\"", "gm.SendDistMail [2] 1 \"\"", "gm.SendDistMail \"t\" \"c\" [1002,5]",
                "gm.SendDistMail 2 \"t\" \"c\" [1002,5]", "gm.SendDistMail [2] \"t\" \"c\" [1002,5]", "gm.SendDistMail 2 \"t\" \"c\" \"\" []",
                "gm.SendDistMail [2] \"t\" \"c\" \"2024-01-02 03:04:05\" [1002,5]",
            })
            {
                Assert.StartsWith("{\"code\":0,\"data\":{\"id\":", Gm(line));
            }
            Assert.Equal("InvalidOperationException: ManagerServer", GmTests.As(AppType.Game, $"gm.SendRoleMail \"{role}\" 1"));
        }

        [Fact]
        public void RoleNamesFakeMoneyAndRoleFiles()
        {
            string role = Fresh(), name = Fresh();
            // Setting a name records it for dist 2. GetRoleName answers one name for a guid, or a
            // map for a list that leaves out guids with no name.
            Assert.Contains($"\"name\":\"{name}\",\"dist\":2", Gm($"gm.SetRoleName \"{role}\" \"{name}\" 2"));
            Assert.Equal(Ok($"\"{name}\""), Gm($"gm.GetRoleName \"{role}\""));
            Assert.Equal(Ok($"{{\"{role}\":\"{name}\"}}"), Gm($"gm.GetRoleName [\"{role}\",\"nobody\"]"));
            Assert.Equal(Ok($"\"{role}\""), Gm($"gm.GetRoleGuid \"{name}\""));
            // Fake money can be sent as guid, amount and name, or as one guid:name:amount string,
            // so 10 plus 5 gives the 15 read from the file.
            Assert.Contains("\"fakeMoney\":10", Gm($"gm.SendFakeMoney \"{role}\" 10 \"{name}\""));
            Gm($"gm.SendFakeMoney \"{role}:{name}:5\"");

            string file = App.Options.GetRoleFile(role);
            // The export reply prints the file path, then the JSON result on a second line. A list
            // reports only its failures, keyed by id with 2101.
            Assert.Equal($"Success export role({role}) data to {file}\n{{\"code\":0}}", Gm($"gm.GetRoleFile \"{role}\" 2"));
            Assert.Equal(15, Serializer.JsonText.Deserialize<DData>(File.ReadAllText(file)).QueryInt("fakeMoney"));
            Assert.Equal($"Success export role({role}) data to {file}\n{{\"nobody\":{{\"code\":2101,\"detail\":\"role nobody\"}}}}", Gm($"gm.GetRoleFile [\"{role}\",\"nobody\"]"));
            // By name, the file is named after the name rather than the guid.
            Assert.Equal($"Success export role({name}) data to {App.Options.GetRoleFile(name)}\n{{\"code\":0}}", Gm($"gm.GetRoleFileByName 2 \"{name}\""));
            Assert.Equal($"{{\"nobody\":{{\"code\":2101,\"detail\":\"name nobody\"}}}}", Gm("gm.GetRoleFileByName 2 [\"nobody\"]"));
            Assert.Equal("InvalidOperationException: ManagerServer", GmTests.As(AppType.Game, $"gm.GetRoleFile \"{role}\""));
        }

        [Fact]
        public void AccountWhiteAndBlackLists()
        {
            string a = Fresh(), b = Fresh(), c = Fresh(), role = Fresh();
            // With no channel given, the entry is echoed with a null channel.
            Assert.Equal(Ok($"{{\"account\":\"{a}\",\"memo\":\"m\",\"channel\":null}}"), Gm($"gm.AddWhiteUser \"{a}\" \"m\""));
            Gm($"gm.AddWhiteUserBatch [\"{b}\",\"{c}\"] \"m2\" \"ch\"");
            string list = Gm("gm.GetWhiteUserList");
            Assert.Contains($"\"account\":\"{b}\"", list);
            Assert.Contains($"\"account\":\"{c}\"", list);
            Assert.Contains($"\"account\":\"{a}\"", Gm($"gm.DelWhiteUser \"{a}\""));
            // The batch delete answers only the accounts it removed, so a, already deleted, is
            // absent.
            Assert.Equal(Ok($"[\"{b}\",\"{c}\"]"), Gm($"gm.DelWhiteUserBatch [\"{b}\",\"{c}\",\"{a}\"]"));
            Assert.DoesNotContain(b, Gm("gm.GetWhiteUserList"));

            // Black entries keep the reason and time exactly as given.
            Assert.Contains("\"reason\":\"cheat\",\"time\":60", Gm($"gm.AddBlackUser \"{a}\" \"cheat\" 60"));
            Gm($"gm.AddBlackUserBatch [\"{b}\",\"{c}\"] \"cheat\"");
            Assert.Contains($"\"account\":\"{a}\"", Gm($"gm.DelBlackUser \"{a}\""));
            // A second delete finds nothing and answers 2101 with the account.
            Assert.Equal($"{{\"code\":2101,\"detail\":\"BlackUser {a}\"}}", Gm($"gm.DelBlackUser \"{a}\""));
            Assert.Equal(Ok($"[\"{b}\",\"{c}\"]"), Gm($"gm.DelBlackUserBatch [\"{b}\",\"{c}\"]"));

            // A chat ban with no time is stored with time -1.
            Assert.Contains("\"time\":-1", Gm($"gm.AddBlackChat \"{a}\""));
            Gm($"gm.AddBlackChatBatch [\"{b}\",\"{c}\"]");
            Assert.Contains($"\"account\":\"{a}\"", Gm($"gm.DelBlackChat \"{a}\""));
            Assert.Equal(Ok($"[\"{b}\",\"{c}\"]"), Gm($"gm.DelBlackChatBatch [\"{b}\",\"{c}\"]"));

            Gm($"gm.SetRoleName \"{role}\" \"{Fresh()}\"");
            // Banning by role also writes the ban into the role's own data, which the exported
            // file shows.
            Assert.Contains("\"reason\":\"bot\",\"time\":3600", Gm($"gm.AddBlackUserByRole \"{role}\" \"bot\" 3600"));
            Gm($"gm.GetRoleFile \"{role}\"");
            Assert.Equal("bot", Serializer.JsonText.Deserialize<DData>(File.ReadAllText(App.Options.GetRoleFile(role))).QueryData("black").QueryString("reason"));
            Assert.Contains($"\"role\":\"{role}\"", Gm($"gm.DelBlackUserByRole \"{role}\""));
            Gm($"gm.AddBlackUserByRoleBatch [\"{role}\",\"{a}\"]");
            // The batch delete by role answers both ids it was given, including a, which the batch
            // add also took as a role.
            Assert.Equal(Ok($"[\"{role}\",\"{a}\"]"), Gm($"gm.DelBlackUserByRoleBatch [\"{role}\",\"{a}\"]"));
            Assert.Equal("InvalidOperationException: ManagerServer", GmTests.As(AppType.Game, "gm.GetWhiteUserList"));
        }
    }
}

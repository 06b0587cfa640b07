/*
 * Drives the cross-server cup, the dan and the daily boss end to end. Roles log in and send
 * commands through TestEnv, and MoveTo shifts the game clock so the cup's timer fires its rounds.
 * TestEnv.Pump lets queued async work and zone replies finish before the asserts run. StartCup is
 * the usual entry point: it sets the clock, resets the singleton cup, starts the zone's cup timer,
 * joins two fresh roles to the dan and syncs. All facts share the singleton cup and mail
 * components, so each fact begins with a reset or a new clock.
 */
using System;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The cross-server cup and dan, and the daily boss, through the client's commands, the game
    /// clock and the zone stand-in. The cup of a week takes the dan players of that week.
    /// </summary>
    public class CupMatchTests
    {
        /// <summary>
        /// The cup component is a singleton, so its state carries from one fact to the next unless
        /// Reset is called.
        /// </summary>
        private static CupMatchComponent Cup => CupMatchComponent.Instance;

        public CupMatchTests()
        {
            TestEnv.Peak();
        }

        /// <summary>
        /// A role of the level that opens the cup and dan, logged in again so it entered the world
        /// at that level; its session.
        /// </summary>
        private static (string, Role) Login(int heroes = 9)
        {
            // A fresh GUID account on every call keeps roles from different facts and calls apart.
            string account = "cup" + Guid.NewGuid().ToString("N");
            DData login = TestEnv.Post("/login", new DData("account", account, "password", "pw"));
            Role role = TestEnv.RoleOf(login.QueryString("session"));
            // The second login matters because cup data is synced when a role enters the world,
            // and the level only counts if it is already set at that moment.
            role.Figure.Level = 20;
            role.AddItem(132, heroes, "test");
            login = TestEnv.Post("/login", new DData("account", account, "password", "pw"));
            return (login.QueryString("session"), role);
        }

        /// <summary>
        /// The cup, and the zone's moves on it, at the game time, after two new roles joined this
        /// week's dan; the roles.
        /// </summary>
        private static (string, Role, string, Role) StartCup(string now)
        {
            // The clock is set first so the cup's version is the week that contains this time.
            TestEnv.SetGameNow(now);
            Cup.Reset();
            Api.Zone.StartCupTimer();
            var (sa, a) = Login();
            var (sb, b) = Login();
            Assert.True(TestEnv.Cmd(sa, "ZONEDAN_JOIN").IsSuccess());
            Assert.True(TestEnv.Cmd(sb, "ZONEDAN_JOIN").IsSuccess());
            // The join commands alone don't make the cup valid; it becomes valid only after
            // SyncRemote and Pump.
            Cup.SyncRemote();
            TestEnv.Pump();
            Assert.True(Cup.IsValid());
            return (sa, a, sb, b);
        }

        private static MailRange Mails(Role role)
        {
            // The 200 pump steps let mail writes finish before the range is read from index 0.
            TestEnv.Pump(200);
            return TestEnv.Run(MailComponentSystem.ReadRangeAsync(MailComponent.Instance, role.Guid, 0));
        }

        [Fact]
        public void TheCupGivesVoteCoinsEachRoundAndMailsThemBackAtItsEnd()
        {
            var (_, a, _, _) = StartCup("2026-05-04 12:00:00");
            Assert.Equal(ZoneCupState.Start, Cup.Timer.State);
            // The version is midnight at the start of the cup's week, twelve hours before the set
            // time, and a joined role carries the same version.
            Assert.Equal(DateMgr.Game.GetTime("2026-05-04 00:00:00"), Cup.Version);
            Assert.Equal(a.ZoneCup.Version, Cup.Version);
            Assert.True(a.ZoneCup.CanJoin);
            // A role made with TestEnv.Login receives no coins when a round pays out.
            string session = TestEnv.Login("cup");
            Role locked = TestEnv.RoleOf(session);
            // Round 1's bullet chats are cleared when that round's coins are handed out.
            BulletChatComponent.Instance.Chats[1] = new System.Collections.Generic.List<DData> { new DData("text", "hi") };

            TestEnv.MoveTo("2026-05-05 10:00:01");
            // Each round pays 50 coins, so the second round brings the total to 100.
            Assert.Equal(50, a.ZoneCup.VoteCoin);
            Assert.Equal(0, locked.ZoneCup.VoteCoin);
            Assert.False(BulletChatComponent.Instance.Chats.ContainsKey(1));
            TestEnv.MoveTo("2026-05-05 12:00:01");
            Assert.Equal(100, a.ZoneCup.VoteCoin);

            // At Finish the coins drop to 0 and come back as a single mail whose attachment is 100
            // CupVoteCoin.
            TestEnv.MoveTo("2026-05-09 00:00:01");
            Assert.Equal(ZoneCupState.Finish, Cup.Timer.State);
            Assert.Equal(0, a.ZoneCup.VoteCoin);
            DData mail = Mails(a).Datas.Values.Single();
            Assert.Equal(Mail.Localize("Mail_ZoneCupVoteTitle"), mail.QueryString("title"));
            DData attach = mail.QueryDataArray("attach").Single();
            Assert.Equal(((int)BonusType.CupVoteCoin, 100), (attach.QueryInt("id"), attach.QueryInt("num")));

            // The zone resets the cup: this server asks again and its roles start afresh.
            a.ZoneCup.SetVote(1, 1);
            long version = Cup.Version;
            // A reset with the same version keeps that version but raises Number and clears the
            // roles' votes.
            Api.Zone.Service.ResetCup(version);
            TestEnv.Pump();
            Assert.Equal(version, Cup.Version);
            Assert.True(Cup.Number >= 2);
            Assert.Equal(0, a.ZoneCup.GetVote(1));

            // The next week's cup, of this week's dan players, starts with no cached vote list.
            Cup.VoteList = new DData[0];
            TestEnv.MoveTo("2026-05-11 00:00:01");
            Assert.Equal((ZoneCupState.Start, DateMgr.Game.GetTime("2026-05-11 00:00:00")), (Cup.Timer.State, Cup.Version));
            Assert.Null(Cup.VoteList);
        }

        [Fact]
        public void ARoleEnteringTheWorldTakesItsCupCoinsAndLaterItsMail()
        {
            var (_, a, _, _) = StartCup("2026-05-12 10:30:00");
            string account = "cup" + Guid.NewGuid().ToString("N");
            Role role = TestEnv.RoleOf(TestEnv.Post("/login", new DData("account", account, "password", "pw")).QueryString("session"));
            // Below the cup's level nothing is synced.
            Assert.Equal(0, role.ZoneCup.Version);

            // Relogging at level 20 syncs the version and the 50 coins of the round already paid
            // that day.
            role.Figure.Level = 20;
            TestEnv.Post("/login", new DData("account", account, "password", "pw"));
            Assert.Equal(Cup.Version, role.ZoneCup.Version);
            Assert.Equal(50, role.ZoneCup.VoteCoin);

            // Away when the cup ends, it has its coins mailed when it comes back.
            TestEnv.Run(SingleComponent<PlayerComponent>.Instance.Unload(role.Id));
            TestEnv.MoveTo("2026-05-16 12:00:00");
            role = TestEnv.RoleOf(TestEnv.Post("/login", new DData("account", account, "password", "pw")).QueryString("session"));
            // On its return the role is balanced, its coins are zeroed, and those 50 coins arrive
            // by mail.
            Assert.True(role.ZoneCup.IsBalanced);
            Assert.Equal(0, role.ZoneCup.VoteCoin);
            Assert.Equal(50, Mails(role).Datas.Values.Single().QueryDataArray("attach").Single().QueryInt("num"));
        }

        [Fact]
        public void RolesVoteOnARoundAndSeeTheVotes()
        {
            var (sa, a, _, _) = StartCup("2026-05-19 10:30:00");
            // The list, once seen, shows new votes after its 3 s cooldown.
            Assert.Equal(0, TestEnv.Cmd(sa, "ZONECUP_VOTE_LIST", new DData("version", Cup.Version)).QueryDataArray("datas").Single().QueryInt("votes1"));
            DData vote = new DData("num", 15, "round", 1, "target", 1);
            // A stake of 15 fails and a stake of 30 succeeds; 50 − 30 leaves 20 coins, and one
            // vote is recorded on round 1.
            Assert.False(TestEnv.Cmd(sa, "ZONECUP_VOTE", vote).IsSuccess());
            vote.Set("num", 30);
            Assert.True(TestEnv.Cmd(sa, "ZONECUP_VOTE", vote).IsSuccess());
            Assert.Equal((20, 1), (a.ZoneCup.VoteCoin, a.ZoneCup.GetVote(1)));
            vote.Set("num", 10);
            // A second vote on the same round is refused.
            Assert.Equal("ZoneCup_Voted", TestEnv.Cmd(sa, "ZONECUP_VOTE", vote).QueryString("err"));

            // Ten seconds later the cooldown has passed, and the list shows the 30 votes.
            TestEnv.MoveTo("2026-05-19 10:30:10");
            DData list = TestEnv.Cmd(sa, "ZONECUP_VOTE_LIST", new DData("version", Cup.Version));
            Assert.Equal(30, list.QueryDataArray("datas").Single().QueryInt("votes1"));
            // A stale version gets Data_Expired, and a round with no match gets Data_Error.
            Assert.Equal("Data_Expired", TestEnv.Cmd(sa, "ZONECUP_VOTE_LIST", new DData("version", 1)).QueryString("err"));
            DData match = TestEnv.Cmd(sa, "ZONECUP_VOTE_MATCH", new DData("round", 1, "version", Cup.Version));
            Assert.Equal((1, 30), (match.QueryInt("round"), match.QueryInt("votes1")));
            Assert.Equal("Data_Error", TestEnv.Cmd(sa, "ZONECUP_VOTE_MATCH", new DData("round", 2, "version", Cup.Version)).QueryString("err"));
        }

        [Fact]
        public void PlayersSetTeamsAndSeeTheirMatchesGroupsAndDanRank()
        {
            var (sa, a, _, b) = StartCup("2026-05-25 12:00:00");
            Assert.True(TestEnv.Cmd(sa, "ZONECUP_UPDATE_TEAM").IsSuccess());
            TestEnv.MoveTo("2026-05-26 12:00:00");
            // Team updates work on the first day and are refused a day later with Unavailable.
            Assert.Equal(ZoneCupInfo.Unavailable, TestEnv.Cmd(sa, "ZONECUP_UPDATE_TEAM").QueryString("err"));

            DData[] mine = TestEnv.Cmd(sa, "ZONECUP_MY_MATCH").QueryDataArray("list");
            Assert.NotEmpty(mine);
            // Every match returned to a role has that role on its left or its right.
            Assert.All(mine, m => Assert.Contains(a.Guid, new[] { m.QueryString("left"), m.QueryString("right") }));
            Assert.Equal(2, TestEnv.Cmd(sa, "ZONECUP_LOAD_GROUPS").QueryDataArray("groups").Length);
            DData match = TestEnv.Cmd(sa, "ZONECUP_LOAD_MATCH", new DData("round", 1));
            // The role's own team is taken from whichever side carries its Guid.
            DData team = match.QueryString("left") == a.Guid ? match.QueryData("leftTeam") : match.QueryData("rightTeam");
            Assert.Equal(a.Guid, team.QueryString("Guid"));
            DData rank = TestEnv.Cmd(sa, "ZONECUP_DAN_RANK");
            Assert.Equal(2, rank.QueryDataArray("list").Length);
            Assert.True(rank.QueryInt("rank") > 0);
        }

        [Fact]
        public void ADanPlayerIsMatchedFightsAndScores()
        {
            TestEnv.MoveTo("2026-06-02 12:00:00");
            Cup.Reset();
            var (sa, a) = Login();
            var (sb, _) = Login(0);
            // MATE before joining is refused.
            Assert.Equal("ZoneDan_No_Join", TestEnv.Cmd(sa, "ZONEDAN_MATE").QueryString("err"));
            // Joining starts the role at 1000 points and dan 1.
            DData joined = TestEnv.Cmd(sa, "ZONEDAN_JOIN", new DData("sign", true));
            Assert.Equal(1000, joined.QueryInt("score"));
            Assert.Equal((1000, 1), (a.ZoneDanInfo.LastViewScore, a.ZoneDanInfo.MaxRankId));
            TestEnv.Cmd(sb, "ZONEDAN_JOIN");

            DData fought = TestEnv.Cmd(sa, "ZONEDAN_MATE");
            Assert.True(fought.IsSuccess(), fought.ToString());
            Assert.True(fought.QueryData("result").QueryBoolean("win"));
            // A win adds 20 points, to 1020, raises the dan to 2, and records the dan task and the
            // daily join.
            Assert.Equal(1020, fought.QueryInt("score"));
            Assert.Equal((1, 1, 2, 1020), (a.ZoneDanInfo.WinCount, a.ZoneDanInfo.BattleCount, a.ZoneDanInfo.MaxRankId, a.ZoneDanInfo.LastViewScore));
            Assert.Equal(2, a.Task.GetRecord(MainTaskType.ZoneDanRank));
            Assert.Equal(1, a.Task.GetDailyProg(DailyTaskType.JOIN_ZONEDAN));

            // Today's free battles used, another costs diamonds.
            a.ZoneDanInfo.BattleCount = ZoneDanInfo.FreeBattleTimes;
            Assert.Equal("NotEnough_Diamond", TestEnv.Cmd(sa, "ZONEDAN_MATE").QueryString("err"));
        }

        [Fact]
        public void DanRolesWorshipAndTakeDailyAndReachRewards()
        {
            var (session, role) = Login();
            // Type 0 worship pays 120 of the worship item.
            DData worship = TestEnv.Cmd(session, "ZONEDAN_WORSHIP", new DData("type", 0));
            Assert.Equal(120, worship.QueryInt("num"));
            Assert.Equal(120, role.GetItemNum((int)BonusType.ZoneDanWorship));
            // Type 1 on the same day is refused as expired, and a TestEnv.Login role gets NotOpen.
            Assert.Equal("Data_Expired", TestEnv.Cmd(session, "ZONEDAN_WORSHIP", new DData("type", 1)).QueryString("err"));
            Assert.Equal("NotOpen", TestEnv.Cmd(TestEnv.Login("cup"), "ZONEDAN_WORSHIP", new DData("type", 1)).QueryString("err"));

            // Battles 1 and 3 and one win are reached, each paid once.
            role.ZoneDanInfo.BattleCount = 3;
            role.ZoneDanInfo.WinCount = 1;
            TestEnv.Cmd(session, "ZONEDAN_DAILY_REWARD");
            TestEnv.Cmd(session, "ZONEDAN_DAILY_REWARD");
            // Two calls give 15 and 5, the same as one, so the second call pays nothing.
            Assert.Equal((15, 5), (role.GetItemNum(1201), role.GetItemNum(1203)));

            // Dans 1 and 2 are reached, each paid once.
            role.ZoneDanInfo.MaxRankId = 2;
            TestEnv.Cmd(session, "ZONEDAN_REACH_REWARD");
            TestEnv.Cmd(session, "ZONEDAN_REACH_REWARD");
            // The reach rewards add 30 to item 1201, making 45, again once only.
            Assert.Equal(45, role.GetItemNum(1201));
        }

        [Fact]
        public void ZoneVoteCoinsReachARoleHereOrAtItsHomeServer()
        {
            var (_, _, _, _) = StartCup("2026-06-09 10:30:00");
            var (sv, resident) = Login();
            var (sw, away) = Login();
            var (sl, loser) = Login();
            // The resident and the away role both stake on target 1, while the loser stakes 50 on
            // target 2.
            Assert.True(TestEnv.Cmd(sv, "ZONECUP_VOTE", new DData("num", 50, "round", 1, "target", 1)).IsSuccess());
            Assert.True(TestEnv.Cmd(sw, "ZONECUP_VOTE", new DData("num", 20, "round", 1, "target", 1)).IsSuccess());
            Assert.True(TestEnv.Cmd(sl, "ZONECUP_VOTE", new DData("num", 50, "round", 1, "target", 2)).IsSuccess());
            TestEnv.Run(SingleComponent<PlayerComponent>.Instance.Unload(away.Id));
            // Only the zone pays: a client cannot send the zone's message.
            Assert.Equal(CodeDef.Command_Unknown, TestEnv.Cmd(sv, "CS2G_ZONECUP_VOTE", new DData("num", 1000)).QueryString("err"));

            // At the round's result the zone settles it: with no teams sent the first side wins;
            // its votes are paid twice their stake.
            TestEnv.MoveTo("2026-06-09 11:30:01");
            TestEnv.Pump(200);
            // Winners get back twice their stake: 0 + 100 = 100, and 30 + 40 = 70 for the away
            // role.
            Assert.Equal(100, resident.ZoneCup.VoteCoin);
            Assert.Equal(0, loser.ZoneCup.VoteCoin);
            Assert.Equal(70, SingleComponent<PlayerComponent>.Instance.Get(away.Id).Role.ZoneCup.VoteCoin);
            // The away role's stored ZoneCup record holds the 70 as well.
            Assert.Equal(70, Serializer.JsonText.Deserialize<DData>(TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(away.Guid, "ZoneCup")))).QueryInt("VoteCoin"));

            // When the cup finishes the zone resets it: its roles start afresh.
            TestEnv.MoveTo("2026-06-13 00:00:01");
            // When the cup finishes, the roles' votes are cleared.
            Assert.Equal(0, resident.ZoneCup.GetVote(1));
        }

        [Fact]
        public void TheDailyBossMovesToEachNewDay()
        {
            TestEnv.MoveTo("2026-06-20 12:00:00");
            DailyBossComponent boss = DailyBossComponent.Instance;
            boss.Awake();
            App.Options.AppType = AppType.Game | AppType.Gate;
            try
            {
                // While AppType is Game | Gate, midnight passes without moving Day.
                TestEnv.MoveTo("2026-06-21 00:00:01");
                Assert.Equal(DateMgr.Game.GetTime("2026-06-20 00:00:00"), boss.Day);
            }
            finally
            {
                // AllServer is restored even if the assert fails, and the next midnight then moves
                // Day.
                App.Options.AppType = AppType.AllServer;
            }
            TestEnv.MoveTo("2026-06-22 00:00:01");
            Assert.Equal(DateMgr.Game.GetTime("2026-06-22 00:00:00"), boss.Day);
        }

        [Fact]
        public void AResetLeavesOneCupTimerRunning()
        {
            StartCup("2026-06-15 12:00:00");
            Cup.Reset();
            // After StartCup and a second Reset, exactly one captured log line carries the round-1
            // broadcast text, so only one timer acted.
            string log = TestEnv.Capture("Info", () => TestEnv.MoveTo("2026-06-16 10:00:01"));
            Assert.Single(log.Split('\n'), line => line.Contains("广播发放第1轮竞猜币"));
        }
    }
}

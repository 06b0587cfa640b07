/*
 * Tests the Castle Peak ladder and its god region through the server's command handlers, with the
 * game clock moved by hand. Each test first calls At to set the game time and empty the shared
 * ladder. It then logs roles in, places them on the ladder with Place, and sends commands through
 * TestEnv.Cmd. The checks read the replies, the roles' CastlePeakInfo, the balanced rank, the
 * stored record and the battle log. All tests share one CastlePeakComponent instance, so each test
 * must reset it before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Castle Peak ladder and the god region, through the client's commands, the game clock
    /// and the zone stand-in.
    /// </summary>
    public class CastlePeakTests
    {
        /// <summary>
        /// The single live component; every helper and test reads and changes this one shared
        /// instance.
        /// </summary>
        private static CastlePeakComponent Peak => CastlePeakComponent.Instance;

        public CastlePeakTests()
        {
            // Runs before every test, so each test starts from a freshly prepared Castle Peak
            // environment.
            TestEnv.Peak();
        }

        /// <summary>
        /// An empty ladder and its timers at the game time.
        /// </summary>
        private static void At(string now)
        {
            // The clock is set before the reset, so the daily version and the timers are computed
            // from this time. Pump then lets the new timers run once.
            TestEnv.SetGameNow(now);
            Peak.Reset(true);
            TestEnv.Pump();
        }

        /// <summary>
        /// A new role with heroes (its first nine are its teams), its session.
        /// </summary>
        public static (string, Role) Login(int heroes = 9)
        {
            string session = TestEnv.Login("cp");
            Role role = TestEnv.RoleOf(session);
            // Item 132 is granted in the number of heroes asked for; the default of nine fills the
            // teams.
            role.AddItem(132, heroes, "test");
            return (session, role);
        }

        private static void Place(Role role, int region, int score)
        {
            // Reuses the role's ladder entry if it has one, so a role moved twice keeps a single
            // member rather than a duplicate.
            CastlePeakMember member = Peak.Data.GetMember(role.Guid) ?? new CastlePeakMember { Guid = role.Guid, ActorId = role.ActorId };
            Peak.Data.Members.Set(member, region, score);
            // Sync copies the new slot onto the role's CastlePeakInfo; without it the role's
            // region and score would still show the old slot.
            Peak.Sync(role);
        }

        private static DData Load(string session, long actorId, int region, int score)
        {
            // The region and score name the slot the client thinks the target holds; the server
            // compares them with the ladder and rejects a slot that has since changed hands.
            return TestEnv.Cmd(session, "CASTLEPEAK_LOAD_OPPONENT", new DData("ActorId", actorId, "Region", region, "Score", score));
        }

        private static bool Won(DData reply)
        {
            // Fails with the whole reply as its message, so a rejected battle shows its error
            // rather than a missing key.
            Assert.True(reply.IsSuccess(), reply.ToString());
            return reply.QueryData("result").QueryBoolean(DK.CastlePeak.IsWin);
        }

        private static long[] Ids(DData reply)
        {
            // Keeps the order the server sent, so the asserts also check that the list is sorted
            // best first.
            return reply.QueryDataArray(DK.Role.List).Select(r => r.QueryLong("ActorId")).ToArray();
        }

        private static DData[] Records(Role role)
        {
            // Pumps first, so work queued by the battles runs before the records are loaded.
            TestEnv.Pump(200);
            DData data = TestEnv.Run(LogRecordComponentSystem.LoadRecordsByGuid(LogRecordComponent.Instance, role.Guid, LogRecordType.KingCastlePeak));
            // Sorted by id, so the oldest record comes first and the index follows the order of
            // the battles.
            return data.QueryData("data").Values.Cast<DData>().OrderBy(r => r.QueryLong("id")).ToArray();
        }

        [Fact]
        public void TheLadderBalancesEachDayAndIsKeptInRedis()
        {
            At("2026-03-04 12:00:00");
            Assert.Equal(CastlePeakState.Normal, Peak.Data.Profile.State);
            // The version is the start of the current game day.
            Assert.Equal(DateMgr.Game.GetTime("2026-03-04 00:00:00"), Peak.Data.Profile.Version);

            // An empty ladder sends no balance.
            TestEnv.MoveTo("2026-03-04 22:00:01");
            // Just after 22:00 the timer has switched the ladder to its daily balance.
            Assert.Equal(CastlePeakState.DailyBalance, Peak.Data.Profile.State);
            Assert.Null(Api.Rank.Service.GetBalanced(RankType.CastlePeak, 0, DateMgr.Game.GetTime("2026-03-04 22:00:00")));

            TestEnv.MoveTo("2026-03-05 12:00:00");
            // The next day the version moves to that day's midnight.
            Assert.Equal(DateMgr.Game.GetTime("2026-03-05 00:00:00"), Peak.Data.Profile.Version);
            var (session, role) = Login();
            Assert.True(Load(session, 1001, 1, 1).IsSuccess());
            Assert.True(Won(TestEnv.Cmd(session, "CASTLEPEAK_STARTBATTLE")));
            TestEnv.MoveTo("2026-03-05 22:00:01");
            var balanced = Api.Rank.Service.GetBalanced(RankType.CastlePeak, 0, DateMgr.Game.GetTime("2026-03-05 22:00:00"));
            // The win over robot 1001 put the role in region 1 with score 1, so its balanced entry
            // carries BuildScore(1, 1).
            Assert.Contains(balanced, e => e.Guid == role.Guid && e.Score == CastlePeakConfig.BuildScore(1, 1));

            // Builds a fresh CastlePeak from storage rather than reading Peak.Data, so these
            // asserts check what was saved: the member's score and the balance state.
            CastlePeak stored = TestEnv.Run(GameplayDomain.Create<CastlePeak>());
            Assert.Equal(1, stored.GetMember(role.Guid).Score);
            Assert.Equal(CastlePeakState.DailyBalance, stored.Profile.State);

            TestEnv.Run(Peak.Unload());
            // Unloading must stop both the ladder timer and the god timer.
            Assert.Null(Peak.Timer);
            Assert.Null(Peak.GodTimer);
            // Ready brings the component back after the unload.
            Peak.Ready();
        }

        [Fact]
        public void ARoleTakesItsLadderSlotWhenItEntersTheWorld()
        {
            At("2026-03-06 12:00:00");
            string account = "cp" + Guid.NewGuid().ToString("N");
            // Posting /login straight away, rather than going through Login, makes the role enter
            // the world with no ladder entry.
            DData login = TestEnv.Post("/login", new DData("account", account, "password", "pw"));
            Role role = TestEnv.RoleOf(login.QueryString("session"));
            // Not on the ladder: the first region's bottom.
            Assert.Equal((1, 0), (role.CastlePeakInfo.Region, role.CastlePeakInfo.Score));

            // The ladder is changed directly without Sync; the second login below must fetch the
            // slot itself.
            Peak.Data.Members.Set(new CastlePeakMember { Guid = role.Guid, ActorId = role.ActorId }, 3, 7);
            TestEnv.Post("/login", new DData("account", account, "password", "pw"));
            Assert.Equal((3, 7), (role.CastlePeakInfo.Region, role.CastlePeakInfo.Score));
            // Entering the world also records the region for the Castle Peak task.
            Assert.Equal(3, role.Task.GetRecord(TaskType.CastlePeak));
        }

        [Fact]
        public void TheListsTopListAndMatchShowTheLadder()
        {
            At("2026-03-09 12:00:00");
            var (session, role) = Login();
            // With no players placed, each region lists its robots, highest slot first.
            Assert.Equal(new long[] { 1005, 1004, 1003, 1002, 1001 }, Ids(TestEnv.Cmd(session, "CASTLEPEAK_GET_LIST", new DData("Region", 1))));
            Assert.Equal(new long[] { 3015, 3014, 3013, 3012, 3011 }, Ids(TestEnv.Cmd(session, "CASTLEPEAK_GET_LIST", new DData("Region", 3))));

            var (_, other) = Login();
            other.Figure.Icon = 7;
            Place(other, 2, 4);
            // Only the placed role is listed for region 2, so with a member present the list shows
            // members rather than robots.
            DData shown = TestEnv.Cmd(session, "CASTLEPEAK_GET_LIST", new DData("Region", 2)).QueryDataArray(DK.Role.List).Single();
            Assert.Equal((other.Guid, other.Name, 7L), (shown.QueryString("Guid"), shown.QueryString("Name"), shown.QueryLong("Icon")));
            Assert.True(shown.QueryLong("Power") > 0);

            DData top = TestEnv.Cmd(session, "CASTLEPEAK_GET_TOPLIST");
            // The top list is keyed p1, p6 and so on by region, each with the three highest slots.
            Assert.Equal(new long[] { 1005, 1004, 1003 }, top.QueryDataArray("p1").Select(r => r.QueryLong("ActorId")));
            Assert.Equal(new long[] { 6050, 6049, 6048 }, top.QueryDataArray("p6").Select(r => r.QueryLong("ActorId")));
            Assert.NotNull(top.QueryDataArray("p7"));

            // A role off the ladder is matched with the first region's five robots, best first.
            Assert.Equal(new long[] { 1005, 1004, 1003, 1002, 1001 }, Ids(TestEnv.Cmd(session, "CASTLEPEAK_MATCH")));
            // Near the top of its region a role meets the slots above and the next region's bottom.
            Place(role, 2, 8);
            // At region 2 score 8 the role meets slots 10 and 9 above it (2010, 2009) and the
            // three lowest of region 3, listed best first.
            Assert.Equal(new long[] { 3003, 3002, 3001, 2010, 2009 }, Ids(TestEnv.Cmd(session, "CASTLEPEAK_MATCH")));

            TestEnv.MoveTo("2026-03-09 22:30:00");
            // Late in the evening, during the daily balance, matching is refused.
            Assert.Equal(ErrType.CastlePeak_No_Time, TestEnv.Cmd(session, "CASTLEPEAK_MATCH").QueryString("err"));
        }

        [Fact]
        public void AChallengeMovesTheLadderReportsAndChargesDiamonds()
        {
            At("2026-03-10 12:00:00");
            var (sa, a) = Login();
            var (sb, b) = Login();

            // A robot's slot: the client builds the robot itself.
            DData load = Load(sa, 1001, 1, 1);
            // A robot opponent comes back with only a battle seed; a member opponent also carries
            // its data under DK.Battle.Opponent.
            Assert.True(load.ContainsKey(DK.Battle.Seed) && !load.ContainsKey(DK.Battle.Opponent), load.ToString());
            DData fought = TestEnv.Cmd(sa, "CASTLEPEAK_STARTBATTLE");
            Assert.True(Won(fought));
            // The reply still shows the attacker's slot before the battle, region 1 with rank 0.
            Assert.Equal((1, 0), (fought.QueryInt("CastlePeakRegion"), fought.QueryInt(DK.CastlePeak.Rank)));
            Assert.Equal((1, 1), (a.CastlePeakInfo.Region, a.CastlePeakInfo.Score));

            // A member's slot, once the day's free battles are used.
            Place(a, 2, 1);
            Place(b, 2, 3);
            // Using up the free battles makes the next load a paid one.
            a.CastlePeakInfo.BattleCount = CastlePeakInfo.MaxFreeBattleTimes;
            a.AddItem(RoleSystem.Diamond, 30, "test");
            load = Load(sa, b.ActorId, 2, 3);
            Assert.Equal(b.Guid, load.QueryData(DK.Battle.Opponent).QueryString("Guid"));
            Assert.True(Won(TestEnv.Cmd(sa, "CASTLEPEAK_STARTBATTLE")));
            // The winner and the loser swap slots: a moves from score 1 to 3 and b drops from 3 to
            // 1.
            Assert.Equal((2, 3), (a.CastlePeakInfo.Region, a.CastlePeakInfo.Score));
            Assert.Equal((2, 1), (b.CastlePeakInfo.Region, b.CastlePeakInfo.Score));
            // The 30 diamonds added leave 10 after the paid battle.
            Assert.Equal(10, a.GetItemNum(RoleSystem.Diamond));
            // Both battles count towards the task, the free one against the robot and the paid one
            // against b.
            Assert.Equal(2, a.Task.GetRecord(TaskType.CastlePeakCount));

            DData[] mine = Records(a);
            Assert.Equal(2, mine.Length);
            // mine[1] is the fight with b. p0 names the opponent, and p3 and p7 are reversed in
            // the defender's record below.
            Assert.Equal((b.Name, true, false), (mine[1].QueryString("p0"), mine[1].QueryBoolean("p3"), mine[1].QueryBoolean("p7")));
            DData theirs = Records(b).Single();
            Assert.Equal((a.Name, false, true), (theirs.QueryString("p0"), theirs.QueryBoolean("p3"), theirs.QueryBoolean("p7")));

            // The slot changed hands: a stale target gets a fresh list; too few diamonds stop a paid battle.
            DData stale = Load(sb, b.ActorId, 2, 3);
            // b targets its old slot of score 3, which a now holds; the error comes with a new
            // list so the client can pick again.
            Assert.Equal(ErrType.CastlePeak_Data_Error, stale.QueryString("err"));
            Assert.NotEmpty(stale.QueryDataArray(DK.Role.List));
            a.CastlePeakInfo.BattleCount = CastlePeakInfo.MaxFreeBattleTimes;
            // With the free battles used again and only 10 diamonds left, a paid load fails before
            // any battle.
            Assert.Equal(ErrType.NotEnough_Diamond, Load(sa, 2005, 2, 5).QueryString("err"));
        }

        public static DData LoadEnemy(string session, int rank, long actorId)
        {
            // The rank is the god rank being attacked; the actor id must be whoever holds it.
            return TestEnv.Cmd(session, "GODREGION_LOAD_ENEMY", new DData(DK.Role.Rank, rank, DK.CastlePeak.ActorId, actorId));
        }

        public static DData Settle(string session, int rank)
        {
            // Settles the battle last loaded by this session against the given rank.
            return TestEnv.Cmd(session, "GODREGION_BATTLE_SETTLE", new DData(DK.Role.Rank, rank));
        }

        /// <summary>
        /// The robot that holds an empty god rank.
        /// </summary>
        public static long GodRobot(int rank)
        {
            // An empty rank's robot has, as its actor id, the BuildScore of the god region and
            // that rank's score.
            return CastlePeakConfig.BuildScore(CastlePeakRegion.GodRegion, ZoneGodConfig.GetRankScore(rank));
        }

        [Fact]
        public void TheGodRegionLoadsEnemiesSettlesBattlesAndSyncsRanks()
        {
            At("2026-04-08 12:00:00");
            var (session, role) = Login();
            // A role not in the last region may not enter the god region.
            Assert.Equal(ErrType.GodRegion_No_Join, LoadEnemy(session, 10, GodRobot(10)).QueryString("err"));

            Place(role, CastlePeakRegion.Last, 1);
            // The robot of rank 10 does not hold rank FirstRank + 1, so the load is refused.
            Assert.Equal(ErrType.Data_Error, LoadEnemy(session, ZoneGodConfig.FirstRank + 1, GodRobot(10)).QueryString("err"));
            Assert.True(LoadEnemy(session, 10, GodRobot(10)).ContainsKey(DK.Battle.Seed));
            Assert.True(Settle(session, 10).IsSuccess());
            Assert.Equal(10, role.CastlePeakInfo.GodRank);
            // The role's best god score is recorded along with its new rank.
            Assert.Equal(CastlePeakConfig.BuildScore(CastlePeakRegion.GodRegion, 1), role.CastlePeakInfo.MaxGodScore);

            // Another role takes rank 10 from it, and the zone tells it so.
            var (s2, r2) = Login();
            Place(r2, CastlePeakRegion.Last, 2);
            // Leaves the holder with a single hero, so r2 wins the settle below.
            role.UnitContainer.Heroes.RemoveRange(1, 8);
            // Rank 10 now belongs to a member, so the load returns the holder's data rather than a
            // robot.
            Assert.Equal(role.Guid, LoadEnemy(s2, 10, role.ActorId).QueryData(DK.Battle.Opponent).QueryString("Guid"));
            Assert.True(Settle(s2, 10).IsSuccess());
            Assert.Equal(10, r2.CastlePeakInfo.GodRank);
            // The beaten holder loses its rank through the zone, without sending any command
            // itself.
            Assert.Equal(0, role.CastlePeakInfo.GodRank);

            // A role whose god data is of an older season loads it from the zone when it enters.
            r2.CastlePeakInfo.GodCookie = 0;
            r2.CastlePeakInfo.GodRank = 0;
            TestEnv.Run(EventSystem.Instance.RunAsync(new AsyncEvent.EnterWorld { Role = r2 }));
            TestEnv.Pump();
            Assert.Equal(10, r2.CastlePeakInfo.GodRank);
            // After the reload the cookie equals the god timer's loop count, so the next entry
            // will not load again.
            Assert.Equal(Peak.GodTimer.Loops, r2.CastlePeakInfo.GodCookie);
        }

        [Fact]
        public void TheGodHostTakesGuardsAndBlessingRequestsAndItsReward()
        {
            At("2026-04-14 12:00:00");
            var (sh, host) = Login();
            var (sg, guard) = Login();
            var (sr, asker) = Login();
            var (s2, second) = Login();
            var (s3, third) = Login();
            // Guarding is refused while the zone has no host.
            Assert.Equal(ErrType.GodRegion_No_Host, TestEnv.Cmd(sg, "GODREGION_TO_GUARD").QueryString("err"));

            // The season's first rank is the next season's host.
            Place(host, CastlePeakRegion.Last, 3);
            Assert.True(LoadEnemy(sh, 1, GodRobot(1)).IsSuccess());
            Assert.True(Settle(sh, 1).QueryData(DK.Role.Result).QueryBoolean(DK.CastlePeak.IsWin));
            // Moving into the next season makes rank 1's holder the host.
            TestEnv.MoveTo("2026-04-20 12:00:00");
            Assert.True(GameWorld.I.Zone.HasGodHost);

            DData show = TestEnv.Cmd(sg, "GODREGION_GET_SHOW_DATA");
            Assert.Equal(host.ActorId, show.QueryDataArray(DK.CastlePeak.List).Single(e => e.QueryInt("Rank") == 1).QueryLong("ActorId"));
            Assert.Equal(host.ActorId, TestEnv.Cmd(sg, "GODREGION_HOST_DATA").QueryLong(DK.CastlePeak.Host));
            Assert.Single(TestEnv.Cmd(sg, "GODREGION_HOST_ALL_DATA").QueryDataArray(DK.CastlePeak.List));
            Assert.True(TestEnv.Cmd(sg, "GODREGION_TO_GUARD").IsSuccess());

            // A friend of the host asks for its blessing: god stones (5 more for a friend) and exp.
            asker.Friends.Guids.Add(host.Guid);
            DData target = new DData(DK.Role.Target, host.ActorId);
            Assert.True(TestEnv.Cmd(sr, "GODREGION_REQUEST_GRAYER", target).IsSuccess());
            // The asker is a friend of the host, so it gets 15 god stones, the 10 base plus 5, and
            // 10 exp.
            Assert.Equal((15, 10), (asker.GetItemNum((int)BonusType.GodStone), asker.GetItemNum((int)BonusType.RoleExp)));
            Assert.Single(TestEnv.Cmd(sh, "GODREGION_HOST_REQUEST").QueryDataArray(DK.CastlePeak.List));
            Assert.True(TestEnv.Cmd(sh, "GODREGION_HOST_REQUEST_SETTING", new DData("Auto", true)).IsSuccess());
            Assert.True(TestEnv.Cmd(sh, "GODREGION_REQUEST_GRAYER_ARGEE", new DData(DK.Role.Target, asker.ActorId)).IsSuccess());
            // Ending the blessing adds 20 more stones, for a total of 35.
            Assert.True(TestEnv.Cmd(sr, "GODREGION_OVER_BLESSING").IsSuccess());
            Assert.Equal(35, asker.GetItemNum((int)BonusType.GodStone));

            // Friend and legion flags that the client sends itself count for nothing.
            Assert.True(TestEnv.Cmd(s2, "GODREGION_REQUEST_GRAYER", new DData(DK.Role.Target, host.ActorId, DK.Friend.IsFriend, true, DK.Legion.IsMember, true)).IsSuccess());
            // second gets only the base 10 even though it sends friend and legion flags; those
            // flags come from the ground truth on the server, not from the request.
            Assert.Equal(10, second.GetItemNum((int)BonusType.GodStone));
            Assert.True(TestEnv.Cmd(s2, "GODREGION_REQUEST_GRAYER_CANCEL").IsSuccess());
            Assert.True(TestEnv.Cmd(s3, "GODREGION_REQUEST_GRAYER", target).IsSuccess());
            // The host refuses third, so third's request adds nothing to the host's reward.
            Assert.True(TestEnv.Cmd(sh, "GODREGION_REQUEST_GRAYER_REFUES", new DData(DK.Role.Target, third.ActorId)).IsSuccess());
            Assert.True(TestEnv.Cmd(s2, "GODREGION_REQUEST_GRAYER", target).IsSuccess());
            // Agreeing to all accepts second's new request, which is the host's second blessing.
            Assert.True(TestEnv.Cmd(sh, "GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL", new DData("Argee", true)).IsSuccess());

            // The host's reward: 5 for its guard and 10 (and 50 exp) for each blessing it gave.
            DData reward = TestEnv.Cmd(sh, "GODREGION_SHOW_HOST_REWARD");
            // 5 for the guard plus 2 × 10 for the two blessings makes 25 stones, and 2 × 50 makes
            // 100 exp.
            Assert.Equal((25L, 100L), (reward.QueryLong(DK.CastlePeak.G), reward.QueryLong(DK.Role.Exp)));
            Assert.True(TestEnv.Cmd(sh, "GODREGION_GET_HOST_REWARD").IsSuccess());
            Assert.Equal(25, host.GetItemNum((int)BonusType.GodStone));
            // The reward can be collected only once.
            Assert.Equal(ErrType.GodRegion_No_HostReward, TestEnv.Cmd(sh, "GODREGION_GET_HOST_REWARD").QueryString("err"));
        }

        /// <summary>
        /// Catches the data platform's tracked events in memory so a test can inspect them; the
        /// other calls do nothing.
        /// </summary>
        internal class Recorder : IDAConsumer
        {
            /// <summary>
            /// Each event's name and its data, in the order tracked.
            /// </summary>
            public readonly List<(string, Dictionary<string, object>)> Events = new List<(string, Dictionary<string, object>)>();

            public void Track(string eventName, Dictionary<string, object> data) => this.Events.Add((eventName, data));

            public void UserSet(Dictionary<string, object> data)
            {
            }

            public void Flush()
            {
            }

            public void Close()
            {
            }
        }

        [Fact]
        public void ALostGodBattleLogsTheAttackersOwnRank()
        {
            At("2026-04-28 12:00:00");
            var (session, role) = Login();
            Place(role, CastlePeakRegion.Last, 4);
            // The win over robot 8 gives the role god rank 8.
            LoadEnemy(session, 8, GodRobot(8));
            Assert.True(Settle(session, 8).IsSuccess());
            var platform = EventSystem.Instance.Create<DataPlatformComponent>();
            var recorder = new Recorder();
            // The recorder is attached only after the first battle, so it sees only the lost one.
            platform.DA = recorder;
            try
            {
                // With no heroes the role loses to robot 2 and keeps rank 8.
                role.UnitContainer.Heroes.Clear();
                LoadEnemy(session, 2, GodRobot(2));
                Assert.True(Settle(session, 2).IsSuccess());
                Assert.Equal(8, role.CastlePeakInfo.GodRank);
                var data = recorder.Events.Single(e => e.Item1 == "castle_peak_battle").Item2;
                Assert.False((bool)data["is_win"]);
                // The log shows the attacker's own rank, 8, not the rank 2 it attacked.
                Assert.Equal((8, 3), ((int)data[DK.CastlePeak.RankNow], (int)data[DK.CastlePeak.ScoreNow]));
            }
            finally
            {
                // Disposed even when an assert fails, so the recorder does not stay attached for
                // other tests.
                platform.Dispose();
            }
        }

        [Fact]
        public void AResetLeavesOneLadderTimerRunning()
        {
            At("2026-05-26 12:00:00");
            var (_, role) = Login();
            Place(role, 2, 2);
            // A second reset on top of At's reset must replace the timer rather than add another
            // one.
            Peak.Reset();
            string log = TestEnv.Capture("Event", () =>
            {
                TestEnv.MoveTo("2026-05-26 22:00:01");
                TestEnv.MoveTo("2026-05-27 00:00:01");
            });
            // Crossing 22:00 and midnight must log the daily balance start exactly once; a
            // leftover timer would log it twice.
            Assert.Single(log.Split('\n'), line => line.Contains("开始每日结算"));
        }
    }
}

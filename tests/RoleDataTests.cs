using System;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The role data the GM fixes change, as the game gives it and keeps it; and what the start
    /// runs for them: legions, the ladder, the destiny arena's season, battle records.
    /// </summary>
    public class RoleDataTests
    {
        public RoleDataTests()
        {
            TestEnv.Gate();
        }

        [Fact]
        public void RewardsGoToTheirPlaceAndComeBackWithTheRole()
        {
            PlayerComponent players = PlayerComponent.Instance;
            var role = new Role { Id = IdGenerater.GenerateId() };
            role.GiveBonus(131, 2, "test");
            role.GiveBonus(5101, 3, "test");
            role.GiveBonus(Role.Diamond, 500, "test");
            role.GiveBonus(1201, 4, "test");
            TestEnv.Run(players.Save(role));

            Role loaded = TestEnv.Run(players.GetOrLoad(role.Id)).Role;
            Assert.Equal(2, loaded.UnitContainer.GetHerosCount());
            Assert.Equal(role.GetUnitList(131), loaded.GetUnitList(131));
            Assert.All(loaded.UnitContainer.Values, u => Assert.Equal((3, 1), (u.Quality, u.Level)));
            Assert.Equal(3, loaded.Equips.Get(5101).Amount);
            Assert.Equal((500L, 500), (loaded.Profile.Diamond, loaded.GetItemNum(Role.Diamond)));
            Assert.Equal(new[] { 1201 }, loaded.Bag.Items.Keys);
            Assert.Equal(CodeDef.NotEnough_Diamond, loaded.CheckCostX(Role.Diamond, 501));
            Assert.Null(loaded.GetUnitList(132));
        }

        private static DData Team(long power)
        {
            return new DData("Name", "T", "team", new DData("Power", power, "units", new[] { new DData("id", 101, "lv", 1, "slot", 1) }.ToList()));
        }

        [Fact]
        public void FoughtBattlesAreKeptForTheClient()
        {
            string session = TestEnv.Login();
            Player player = TestEnv.RoleOf(session).Player;
            // Eleven battles, the first the weakest: it leaves both lists and its record goes.
            for (int i = 0; i <= BattleRecordComponent.Max; i++)
            {
                player.AddBattle(BattleType.Normal, i + 1, Team(0));
                Assert.True(TestEnv.Run(BattleHelper.QueryBattle(BattleType.Normal, player, new DData("team", Team(i * 10)), BattleCheckKind.Default)).IsSuccess());
            }

            var where = new DData("type", (int)BattleType.Normal, "group", player.Role.Id);
            DData lists = TestEnv.Cmd(session, "LOAD_BATTLE_RECORD", where);
            DData[] strongest = lists.QueryDataArray("p");
            DData[] latest = lists.QueryDataArray("t");
            Assert.Equal(Enumerable.Range(1, 10).Reverse().Select(i => i * 10L), strongest.Select(r => r.QueryLong("power")));
            Assert.Equal(BattleRecordComponent.Max, latest.Length);

            where.Set("id", strongest[0].QueryString("id"));
            where.Set("power", true);
            DData best = TestEnv.Cmd(session, "QUERY_BATTLE_RECORD", where).QueryData("d");
            Assert.Equal(100L, best.QueryData("r").QueryData("team").QueryLong("Power"));
            Assert.NotNull(best.QueryData("logDb"));
            Assert.Equal(best.QueryString("id"), latest[0].QueryString("id"));

            where.Set("power", false);
            where.Set("id", "nosuchrecord");
            Assert.Equal(CodeDef.BattleRecord_NotFound, TestEnv.Cmd(session, "QUERY_BATTLE_RECORD", where).QueryString("err"));
        }

        [Fact]
        public void LegionsAreLoadedAtStart()
        {
            var before = new LegionComponent();
            string guid = "legion" + Guid.NewGuid().ToString("N");
            var legion = new Legion { Guid = guid, Name = "L", Level = 3 };
            legion.Members["m1"] = new LegionMember { Guid = "m1" };
            legion.BargainInfo.BargainData.SetInt("m1", 2);
            before.Legions[guid] = legion;
            TestEnv.Run(before.SaveAsync());
            before.Dispose();

            LegionComponent legions = EventSystem.Instance.Create<LegionComponent>();
            // A later round trip on the same connection comes back after the start's load.
            TestEnv.Run(Redis.COMMON.GetAsync(guid));
            Legion loaded = legions.GetLegion(guid);
            Assert.Equal(("L", 3, 2), (loaded.Name, loaded.Level, loaded.BargainInfo.BargainData.QueryInt("m1")));
            Assert.Equal(new[] { "m1" }, loaded.Members.Keys);
            Assert.Equal("L", TestEnv.Run(legions.GetReplicaAsync(guid)).Name);
            Assert.Null(TestEnv.Run(legions.GetReplicaAsync("nosuchlegion")));
        }

        [Fact]
        public void AnEmptyLadderIsFilledWithRobots()
        {
            string key = "test:ladder:" + Guid.NewGuid().ToString("N");
            var ladder = new LadderComponent { HASH_KEY = key, TEAM_HASH_KEY = key + ":team" };
            TestEnv.Run(ladder.Init());
            Assert.Equal(LadderComponentSystem.RobotCount, TestEnv.Run(Redis.COMMON.LoadDDataAsync(key)).Count);
            string first = ladder.Ranks.First(p => Convert.ToInt32(p.Value) == 1).Key;
            Assert.True(first.UID().IsRobot());
            Assert.Equal(LadderComponentSystem.RobotHeroes, ladder.Teams.QueryData(first).QueryData("team").QueryDataArray("units").Length);
            Assert.Equal(LadderComponentSystem.RobotCount, TestEnv.Run(Api.Rank.QueryAroundAsync(LadderComponent.RankType, 0, first, 0, 0, 0))[0].QueryLong("score"));

            TestEnv.Run(ladder.Unload());
            Assert.Null(ladder.Ranks);
            TestEnv.Run(ladder.Init());
            Assert.Equal(1, ladder.Ranks.QueryInt(first));
            Assert.Equal(LadderComponentSystem.RobotCount, ladder.Ranks.Count);
        }

        [Fact]
        public void DestinyArenaSeasonFollowsTheGameClock()
        {
            TestEnv.Console();
            var arena = SingleComponent<ZoneDestinyArenaComponent>.Instance;
            arena.Timer?.Dispose();
            TestEnv.SetGameNow("2026-01-20 00:00:00");
            arena.StartTimer();
            Assert.Equal((2, ZoneDestinyArenaComponentSystem.Begin), (arena.Season, arena.State));
            TestEnv.SetGameNow("2026-02-01 12:00:00");
            ChainTimer.UpdateAll();
            Assert.Equal((2, ZoneDestinyArenaComponentSystem.Balance), (arena.Season, arena.State));
            TestEnv.SetGameNow("2026-02-02 00:00:01");
            ChainTimer.UpdateAll();
            Assert.Equal((3, ZoneDestinyArenaComponentSystem.Begin), (arena.Season, arena.State));
        }
    }
}

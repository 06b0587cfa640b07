/*
 * Checks two kinds of role state through the game's own paths. Rewards given to a Role are saved
 * by PlayerComponent, loaded back, and each kind is expected in its own store. Battles queried for
 * a logged-in player are kept in a power list and a time list, which the client reads by command.
 */
using System;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The role data the GM fixes change, as the game gives it and keeps it, and the battle
    /// records kept for the client.
    /// </summary>
    public class RoleDataTests
    {
        public RoleDataTests()
        {
            // xUnit builds a fresh instance for each test, so this runs before every test and
            // before the shared components and commands below are used.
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
            // Run waits for the save to finish, so the GetOrLoad below finds the saved role.
            TestEnv.Run(players.Save(role));

            Role loaded = TestEnv.Run(players.GetOrLoad(role.Id)).Role;
            Assert.Equal(2, loaded.UnitContainer.GetHeroCount());
            Assert.Equal(role.GetUnitList(131), loaded.GetUnitList(131));
            // An amount of 2 for 131 is expected as two separate units, each at quality 3 and
            // level 1, not as one stacked entry. The unit list must be the same before and after
            // the round trip.
            Assert.All(loaded.UnitContainer.Values, u => Assert.Equal((3, 1), (u.Quality, u.Level)));
            Assert.Equal(3, loaded.Equips.Get(5101).Amount);
            // Diamonds are held on the profile, but GetItemNum must read the same 500. A cost of
            // 501 is one more than is held, so CheckCostX refuses it.
            Assert.Equal((500L, 500), (loaded.Profile.Diamond, loaded.GetItemNum(Role.Diamond)));
            Assert.Equal(new[] { 1201 }, loaded.Bag.Items.Keys);
            Assert.Equal(CodeDef.NotEnough_Diamond, loaded.CheckCostX(Role.Diamond, 501));
            Assert.Null(loaded.GetUnitList(132));
        }

        /// <summary>
        /// Builds a team record whose Power is the given value and which holds one unit. The record
        /// lists below rank battles by this Power.
        /// </summary>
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
                // Each pass registers a battle and then queries it with a team of power i*10, so
                // the powers run 0, 10, and so on up to 10*Max.
                Assert.True(TestEnv.Run(BattleHelper.QueryBattle(BattleType.Normal, player, new DData("team", Team(i * 10)), BattleCheckKind.Default)).IsSuccess());
            }

            var where = new DData("type", (int)BattleType.Normal, "group", player.Role.Id);
            DData lists = TestEnv.Cmd(session, "LOAD_BATTLE_RECORD", where);
            DData[] strongest = lists.QueryDataArray("p");
            DData[] latest = lists.QueryDataArray("t");
            // The power list is ordered highest first, from 100 down to 10. The 0 from the first
            // pass is gone because the list holds only Max records.
            Assert.Equal(Enumerable.Range(1, 10).Reverse().Select(i => i * 10L), strongest.Select(r => r.QueryLong("power")));
            Assert.Equal(BattleRecordComponent.Max, latest.Length);

            where.Set("id", strongest[0].QueryString("id"));
            where.Set("power", true);
            DData best = TestEnv.Cmd(session, "QUERY_BATTLE_RECORD", where).QueryData("d");
            Assert.Equal(100L, best.QueryData("r").QueryData("team").QueryLong("Power"));
            Assert.NotNull(best.QueryData("logDb"));
            // The last battle is both the newest and the strongest, so the record fetched by power
            // also heads the time list.
            Assert.Equal(best.QueryString("id"), latest[0].QueryString("id"));

            where.Set("power", false);
            where.Set("id", "nosuchrecord");
            Assert.Equal(CodeDef.BattleRecord_NotFound, TestEnv.Cmd(session, "QUERY_BATTLE_RECORD", where).QueryString("err"));
        }
    }
}

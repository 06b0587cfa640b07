/*
 * Exercises DrawHelper and the related static draw helpers, partly by calling them directly and
 * partly through their Debug_ simulators. Each simulator runs inside TestEnv.Capture, and the test
 * searches the captured log of one level for summary text, so these assertions depend on the exact
 * log wording. Checks that must repeat seed RandomX with a fixed long, and several tests carry one
 * generator or ref counters across calls, so their outcome depends on call order. Ids such as
 * 1320, 704, 702 and 5001 come from the loaded config categories, so changing that data changes
 * the results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    public class DrawTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every Fact, so this field is fetched again from
        /// TestEnv.Draw for each test.
        /// </summary>
        private readonly DrawHelper draw = TestEnv.Draw();

        /// <summary>
        /// Removes timestamps of the form yyyy-MM-dd HH:mm:ss.ffff and the space after them, so two
        /// captured logs can be compared by content alone. A timestamp with a different fraction
        /// length stays in place and makes the logs differ.
        /// </summary>
        private static string WithoutTimes(string log) => Regex.Replace(log, @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{4} ", "");

        [Fact]
        public void HeroSpiritBoxOddsAndSeededDynamicPity()
        {
            // Simulates 1000 draws from box 1320. The log must contain the count summary and at
            // least one Orange quality line.
            string odds = TestEnv.Capture("Warning", () => draw.Debug_DrawHeroSpirit(1320, 1000));
            Assert.Contains("招募[1]共1000次结果", odds);
            Assert.Contains("品质[Orange]", odds);

            // Two runs with identical arguments must produce identical logs once times are
            // removed, so the simulation is deterministic for these inputs. The first run must
            // also report the forced pity five times.
            string first = TestEnv.Capture("Warning", () => draw.Debug_HeroSpiritBoxGuard(4, 5, 300, 7));
            string second = TestEnv.Capture("Warning", () => draw.Debug_HeroSpiritBoxGuard(4, 5, 300, 7));
            Assert.Contains("强制保底触发：5次", first);
            Assert.Equal(WithoutTimes(first), WithoutTimes(second));

            // Without red in the weights, red comes only at the gold box's hard pity, every 90 draws.
            var state = new HeroSpiritBoxState();
            // Each call gets a fresh RandomX(1L) but the same state by ref, so only the stored
            // pity progress differs between calls. The query is lazy: the single Count() below
            // runs all 180 resolutions, and enumerating it again would continue from the advanced
            // state.
            var reds = Enumerable.Range(1, 180).Where(_ => HeroSpiritBoxGuard.ResolveQuality(3, new[] { 1, 1, 1, 1, 0 }, new int[5], new RandomX(1L), ref state, false, out HeroSpiritBoxDrawLog _log) == 5);
            Assert.Equal(2, reds.Count());
            // The argument set 1, 1, 1 has no dynamic odds configured, and the simulator must
            // report that at Error level.
            Assert.Contains("没有配置动态概率", TestEnv.Capture("Error", () => draw.Debug_HeroSpiritBoxGuard(1, 1, 1)));
        }

        [Fact]
        public void PreDrawGuardsCapAndCardPick()
        {
            // One RandomX(5L) drives every PreDraw and Debug_Select below in sequence. Inserting
            // or reordering a call shifts every later random result.
            var random = new RandomX(5L);
            var cards = new int[10];
            var ex = new ExDrawType[10];
            // With DrawParam(9, 10), normal pity fires on this draw. GuardNormal reads 1 and fills
            // cards[0], so guard positions are one-based.
            var param = new DrawParam(9, 10) { MaxQuality = (int)Quality.Orange };
            // param is passed by ref and PreDraw may change it, so each later case builds a fresh
            // DrawParam instead of reusing it.
            DrawResult result = draw.PreDraw(ref param, cards, ex, DrawType.None, random);
            Assert.Equal(1, result.GuardNormal);
            Assert.Equal((int)Quality.Orange, cards[0]);

            // A task ten-draw fixes four oranges and turns every other orange into purple.
            param = new DrawParam(0, 0) { MaxQuality = 3, TaskSpecialTenDraw = true, TaskSpecialIndexArr = new[] { 1, 3, 5, 7 } };
            draw.PreDraw(ref param, cards, ex, DrawType.None, random);
            // cards still holds the Orange left in slot 0 by the previous call. The assertion
            // therefore also requires that slot to drop below quality 3.
            Assert.Equal(new[] { 1, 3, 5, 7 }, Enumerable.Range(0, 10).Where(i => cards[i] >= 3));

            // The special card's pity reserves its slot.
            param = new DrawParam(0, 0, 115, 120, 66) { MaxQuality = 3 };
            // GuardSpecial 5 fills cards[4], the same one-based rule as GuardNormal, and card 66
            // from the constructor lands there.
            result = draw.PreDraw(ref param, cards, ex, DrawType.Theme, random);
            Assert.Equal(5, result.GuardSpecial);
            Assert.Equal(66, cards[4]);

            // Only 131 and 132 have weights, each 1000. With a null second map and ExDrawType.SS,
            // fifty picks must all return 132, so 131 is left out in that mode despite its equal
            // weight.
            var pool = new List<int> { 131, 132, 133, 141 };
            var props = new Dictionary<int, int> { [131] = 1000, [132] = 1000 };
            Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(132, draw.Debug_Select(pool, null, props, ExDrawType.SS, random)));
            // An orange unit missing from the weights never comes; a disabled one neither.
            var picks = Enumerable.Range(0, 300).Select(_ => draw.Debug_Select(pool, new Dictionary<int, int> { [132] = 9 }, props, ExDrawType.All, random)).ToList();
            Assert.Equal(new[] { 131, 132 }, picks.Distinct().OrderBy(i => i));
            // Earlier hits of 132 take 80% of its weight.
            Assert.InRange(picks.Count(i => i == 132), 20, 90);
            // A pool holding only 141 and no weight maps at all yields 0, not 141.
            Assert.Equal(0, draw.Debug_Select(new List<int> { 141 }, null, null, ExDrawType.All, random));
        }

        [Fact]
        public void StandardRaceSoulStoneAndCrystalSimulators()
        {
            // An argument of 40 must yield a 400-draw summary.
            string log = TestEnv.Capture("Warning", () => draw.Debug_Draw(40));
            Assert.Contains("400次 时光招募 结果", log);
            // Guard 20: never more than 20 draws between two 5-star cards.
            var hits = Regex.Matches(log, @"\[第(\d+)抽\]").Select(m => int.Parse(m.Groups[1].Value)).Prepend(0).ToList();
            // The hit numbers are prefixed with 0, and each gap between neighbours must lie in
            // 1..20. For hits 0, 12 and 30 the gaps 12 and 18 pass, while a gap of 21 would fail.
            Assert.All(hits.Zip(hits.Skip(1)), pair => Assert.InRange(pair.Second - pair.First, 1, 20));

            Assert.Contains("种族Demigod 总抽数50", TestEnv.Capture("Warning", () => draw.Debug_DrawRace(10, 5, UnitRace.Demigod)));
            Assert.Contains("100次 [1810] 招募结果", TestEnv.Capture("Warning", () => draw.Debug_SoulStone(100)));
            Assert.Contains("英雄次数:60|100%", TestEnv.Capture("Warning", () => draw.Debug_RaceDrawAccu(60)));
            // The arguments are reversed relative to the usual expected/actual order, so the
            // returned unit's UnitType name must be a substring of "Guard".
            Assert.Contains(UnitConfigCategory.Instance.Get(draw.RaceDrawAccu(null, (int)UnitRace.Human, false, new RandomX(2L))).UnitType.ToString(), "Guard");
        }

        [Fact]
        public void ThemeWishShapeAndWheelDraws()
        {
            // With hero pity off the weightless wish never comes; with it on it comes at every 50th draw.
            Assert.DoesNotContain("指定英雄", TestEnv.Capture("Warning", () => draw.Debug_DrawThemeWish(10, 704, 131, 1, false)));
            Assert.Contains("指定英雄[131]共2次", TestEnv.Capture("Warning", () => draw.Debug_DrawThemeWish(10, 704, 131, 1)));

            var random = new RandomX(11L);
            List<WishDrawPropConfig> pool = WishDrawPropConfigCategory.Instance.GetPool(704, 131);
            // drawTimes, heroTimes, totalTimes, tenGuard and last are carried by ref through all
            // 100 calls, so each call continues the earlier counters. The lazy Where runs only
            // once, when Assert.Equal enumerates it.
            var drawTimes = new Dictionary<int, int> { [0] = 0 };
            int heroTimes = 0, totalTimes = 0, tenGuard = 0;
            bool last = false;
            var guaranteed = Enumerable.Range(1, 100).Where(_ =>
            {
                DrawHelper.DrawThemeShape(704, 131, 50, drawTimes, new List<WishDrawPropConfig>(), ref heroTimes, ref totalTimes, ref tenGuard, out bool guarantee, random, false, ref last);
                return guarantee;
            });
            // guarantee must be true on exactly the 50th and 100th calls.
            Assert.Equal(new[] { 50, 100 }, guaranteed);

            ThemesConfig wheelTheme = ThemesConfigCategory.Instance.Get(702);
            var wheel = wheelTheme.GetCategory3<ThemeWheelDrawConfigCategory>();
            // Reward 1 of wheel theme 702 serves as the big reward. luck accumulates by ref across
            // spins.
            ThemeWheelDrawConfig big = wheel.Get(1);
            int luck = 0;
            bool gotBig = false;
            for (int i = 0; i < 50 && !gotBig; i++)
            {
                // With the flag false, the big reward must turn up within 50 spins. The loop stops
                // as soon as it does.
                gotBig = DrawHelper.DrawThemeWheel(wheel, big, 50, ref luck, false, out _, random).IsBigReward;
            }
            Assert.True(gotBig);
            luck = 0;
            // With the flag true and luck reset, 200 spins never pay the big reward, and luck ends
            // at exactly 50.
            Assert.All(Enumerable.Range(0, 200), i => Assert.False(DrawHelper.DrawThemeWheel(wheel, big, 50, ref luck, true, out _, random).IsBigReward));
            Assert.Equal(50, luck);
            Assert.Equal(2, wheel.GetPool(1, 30)[0].Pool);
            Assert.Contains("轮盘保底统计", TestEnv.Capture("Warning", () => draw.Debug_DrawThemeWheel(100, 0, 0, false)));
            Assert.Contains("心愿物品[133]", TestEnv.Capture("Warning", () => draw.Debug_DrawThemeThrone(100)));
        }

        [Fact]
        public void CastleTrainCampDynamicOdds()
        {
            // When the third and fourth arguments are 0, the result is 100. With 300 and 2 it is
            // 45 at 40, 600 at 120 and -1 at 150, so the last argument alone moves the result
            // across those cases.
            Assert.Equal(100, DrawHelper.GetDynamicProp(1000, 10, 0, 0, 10));
            Assert.Equal(-1, DrawHelper.GetDynamicProp(1000, 10, 300, 2, 150));
            Assert.Equal(45, DrawHelper.GetDynamicProp(1000, 10, 300, 2, 40));
            Assert.Equal(600, DrawHelper.GetDynamicProp(1000, 10, 300, 2, 120));
            var configs = CastleTrainCampDrawConfigCategory.Instance.GetConfig(true);
            // For the config list with an empty second list and a last argument of 150, index 0 is
            // chosen.
            Assert.Equal(0, DrawHelper.GetDynamicCastleTrainCampDrawIndex(configs, new List<int>(), 1000, 10, 1, 150));
            Assert.Contains("堡垒训练营抽奖测试:总次数500", TestEnv.Capture("Error", () => draw.Debug_CastleTrainCamp(50, 10, true)));
        }

        [Fact]
        public void GiftBoxOddsOnARoleLoadedFromRedis()
        {
            TestEnv.UseRedis();
            // Reuses the existing PlayerComponent instance if there is one, otherwise creates one.
            var players = PlayerComponent.Instance ?? new PlayerComponent();
            var role = new Role { Id = IdGenerater.GenerateId() };
            role.DrawInfo.BoxRandomRecord.SetInt("9", 4);
            TestEnv.Run(players.Save(role));
            // The role is saved but not yet loaded into a Player, so the simulator must report it
            // as offline instead of opening the box.
            Assert.Contains("不在线", TestEnv.Capture("Error", () => draw.Debug_UseBox(role.Guid, 5001, 10)));

            // Loading the role creates the Player whose DrawInfo is checked after the 200
            // simulated openings.
            Player player = TestEnv.Run(players.GetOrLoad(role.Id));
            string log = TestEnv.Capture("Error", () => draw.Debug_UseBox(role.Guid, 5001, 200));
            Assert.Contains("宝箱抽奖测试:总次数200 总权重10000", log);
            // Sums every percentage printed per item. The total must be 100 within 0.1 to allow
            // for float rounding in the log.
            float rates = Regex.Matches(log, @"概率:([\d.]+)%").Sum(m => float.Parse(m.Groups[1].Value));
            Assert.InRange(rates, 99.9f, 100.1f);
            // The box record set to 4 before saving must be gone after the simulation.
            Assert.Empty(player.Role.DrawInfo.BoxRandomRecord);
            // Id 9 is not a box, so the simulator logs it as missing.
            Assert.Contains("宝箱[9]不存在", TestEnv.Capture("Error", () => draw.Debug_UseBox(role.Guid, 9, 1)));
        }

        [Fact]
        public void BigPrizeCooldownZeroesItsWeight()
        {
            var role = new Role();
            var items = BoxItemConfigCategory.Instance.GetItems(5001);
            var weights = new List<int>();
            bool limited = false;
            role.DrawInfo.BoxRandomRecord.SetInt("9", 15);
            // The box record "9" starts at 15. One call with true and 10 sets limited, sets the
            // fourth weight to 0 and leaves the record at 5.
            role.GetRandomBoxWeights(items, weights, ref limited, true, 10);
            Assert.True(limited);
            Assert.Equal(new[] { 6000, 3000, 900, 0 }, weights);
            Assert.Equal(5, role.DrawInfo.BoxRandomRecord.QueryInt("9"));
            role.GetRandomBoxWeights(items, weights, ref limited, true, 10);
            role.GetRandomBoxWeights(items, weights, ref limited, true, 10);
            // After two more calls the fourth weight is back at 100.
            Assert.Equal(100, weights[3]);
        }

        [Fact]
        public void HardPityOf120()
        {
            string log = TestEnv.Capture("Warning", () => draw.TestDraw(1200));
            int hits = int.Parse(Regex.Match(log, @"命中:(\d+)").Groups[1].Value);
            // Passes for any hit count between 10 and 1200 in the 1200 simulated draws.
            Assert.InRange(hits, 10, 1200);
        }

        [Fact]
        public void DrawCostAndCheck()
        {
            var role = new Role();
            // Item 1203 count 5 and item 1038 count 1000 set the role's stock for all the checks
            // below.
            role.Bag.Items[1203] = 5;
            role.Bag.Items[1038] = 1000;
            // CheckDraw returns null when the draw is allowed and an error key otherwise. A Race
            // draw of 5 passes, a Race draw of 10 and a Normal draw of 3 give Data_Error, and a
            // Normal draw of 1 gives NotEnough_Item.
            Assert.Null(draw.CheckDraw(role, 5, DrawType.Race));
            Assert.Equal("Data_Error", draw.CheckDraw(role, 10, DrawType.Race));
            Assert.Equal("Data_Error", draw.CheckDraw(role, 3, DrawType.Normal));
            Assert.Equal("NotEnough_Item", draw.CheckDraw(role, 1, DrawType.Normal));
            Assert.Null(draw.CheckDraw(role, 10, DrawType.Friend));
            // Eleven Friend draws need 1100, which is 100 per draw.
            Assert.Equal(1100, draw.GetNeedToken(DrawType.Friend, 11));
            // Filling the hero list to the bag limit makes even a single Race draw fail with
            // Unit_HeroBagFull.
            role.UnitContainer.Heroes.AddRange(Enumerable.Repeat(131, role.GetHeroBagLimit()));
            Assert.Equal("Unit_HeroBagFull", draw.CheckDraw(role, 1, DrawType.Race));
        }
    }
}

/*
 * These tests drive the theme commands through the gate with `TestEnv.Cmd` and check both the
 * reply and the role's items and theme state afterwards. Each test first calls `Login`, which sets
 * the game clock to `Now` and signs in one role, so every test starts from a fresh, logged-in
 * role. Failures are read back with `Err` as the reply's "err" code. Some tests write theme fields
 * directly, such as progress, pity counters or free-draw flags, to reach a boundary without paying
 * for every step.
 */
using System.Collections.Generic;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The theme commands of ThemeComponentSystem.cs, sent through the gate by a logged-in role
    /// while the themes of Config/Theme/ThemesConfig.txt (from 2026-12-09) are open.
    /// </summary>
    public class ThemeTests
    {
        /// <summary>
        /// The fixed game time that every test runs at, so the configured themes count as open and
        /// time-based results can be repeated.
        /// </summary>
        public const string Now = "2026-12-10 12:00:00";

        /// <summary>
        /// The clock is set before logging in, so the role and its themes are created at `Now`;
        /// returns the session for `TestEnv.Cmd` and the role for direct checks.
        /// </summary>
        public static (string session, Role role) Login()
        {
            TestEnv.SetGameNow(Now);
            string session = TestEnv.Login("theme");
            return (session, TestEnv.RoleOf(session));
        }

        /// <summary>
        /// Reads the error code a failed command puts under "err".
        /// </summary>
        public static string Err(DData reply) => reply.QueryString("err");

        /// <summary>
        /// Builds command arguments from alternating key and value pairs, for example ("id", 801,
        /// "no", 1).
        /// </summary>
        public static DData Args(params object[] keyValues) => new DData(keyValues);

        [Fact]
        public void ShopFreeSlotAndBuyScore()
        {
            var (s, role) = Login();
            role.AddItem(1002, 300, "test");
            // Buying one of slot 1 costs 100 of item 1002 (300 becomes 200) and gives one 3011.
            Assert.True(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 801, "no", 1, "num", 1)).IsSuccess());
            Assert.Equal(1, role.GetItemNum(3011));
            Assert.Equal(200, role.GetItemNum(1002));
            // After one purchase, asking for two more gives Activity_Shopout, so the slot's limit
            // is below three.
            Assert.Equal(CodeDef.Activity_Shopout, Err(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 801, "no", 1, "num", 2))));
            // Slot 9 does not exist in theme 801, so the reply is Data_Error.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 801, "no", 9, "num", 1))));

            Assert.True(TestEnv.Cmd(s, "THEME_BONUS_FREE", Args("id", 801, "no", 2)).IsSuccess());
            Assert.Equal(5, role.GetItemNum(3012));
            Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(s, "THEME_BONUS_FREE", Args("id", 801, "no", 2))));

            // Buying 3 score points on theme 801 raises its ProgValue from 0 to 3.
            Assert.True(TestEnv.Cmd(s, "THEME_BUY_SCORE", Args("id", 801, "num", 3)).IsSuccess());
            Assert.Equal(3, role.GetTheme(801).ProgValue);
            Assert.Equal(CodeDef.NotEnough_Diamond, Err(TestEnv.Cmd(s, "THEME_BUY_SCORE", Args("id", 801, "num", 99))));
            // A level pass sells levels of 10 points, up to its last (third) level.
            role.AddItem(1002, 1000, "test");
            Assert.True(TestEnv.Cmd(s, "THEME_BUY_SCORE", Args("id", 802, "num", 1)).IsSuccess());
            Assert.Equal(10, role.GetTheme(802).ProgValue);
            // After one level (10 points), three more would pass the third level, so the reply is
            // Activity_NoTimes.
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "THEME_BUY_SCORE", Args("id", 802, "num", 3))));
        }

        [Fact]
        public void SetNewAndTimeMemoryFlags()
        {
            var (s, role) = Login();
            Assert.True(TestEnv.Cmd(s, "THEME_SET_NEW", Args("id", 806)).IsSuccess());
            Assert.True(role.GetTheme(806).NewFlag);
            // Theme 999 is not configured, so commands that name it return Data_Error.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_SET_NEW", Args("id", 999))));

            Assert.True(TestEnv.Cmd(s, "THEME_TIMEMEMORY_VIEWED", Args("id", 806)).IsSuccess());
            Assert.Equal(1, role.GetTheme(806).ProgValue);
            role.GetTheme(806).ProgValue = 5;
            // Viewing again after ProgValue is set to 5 leaves it at 5, so viewing does not reset
            // or lower the value.
            TestEnv.Cmd(s, "THEME_TIMEMEMORY_VIEWED", Args("id", 806));
            Assert.Equal(5, role.GetTheme(806).ProgValue);
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_TIMEMEMORY_VIEWED", Args("id", 999))));
        }

        [Fact]
        public void FavourPassAndHeroGradeFavour()
        {
            var (s, role) = Login();
            Assert.True(TestEnv.Cmd(s, "THEME_SET_FAVOR_PASS", Args("id", 803, "index", 1)).IsSuccess());
            Assert.Equal(1, role.GetTheme(803).ProgValue2);
            // Index 3 is outside the favour pass choices, while index 1 is accepted.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_SET_FAVOR_PASS", Args("id", 803, "index", 3))));

            // The grade theme takes the chosen hero's grade record (1507).
            role.Records[1507] = new Dictionary<int, int> { [132] = 4 };
            // Index 1 selects hero 132, whose grade of 4 in record 1507 becomes ProgValue.
            // Choosing also sets NewFlag.
            Assert.True(TestEnv.Cmd(s, "THEME_HERO_GRADE_FAVOR", Args("id", 804, "index", 1)).IsSuccess());
            Assert.Equal(4, role.GetTheme(804).ProgValue);
            Assert.True(role.GetTheme(804).NewFlag);
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_HERO_GRADE_FAVOR", Args("id", 804, "index", -1))));
        }

        [Fact]
        public void HeroGachaPaysFreeThenItemThenDiamondsWithPity()
        {
            var (s, role) = Login();
            // The first single draw is free. It returns one card, one 3002 and one hero.
            DData free = TestEnv.Cmd(s, "THEME_HERO_DRAW", Args("id", 805, "num", 1));
            Assert.Single(free.QueryIntArray("cards"));
            Assert.Equal(1, role.GetItemNum(3002));
            Assert.Single(role.UnitContainer.Heroes);
            // Only 1 or 10 draws are accepted, so 5 gives Data_Error.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_HERO_DRAW", Args("id", 805, "num", 5))));

            role.AddItem(3001, 10, "test");
            // A ten-draw uses the ten 3001 items first, leaving none.
            Assert.Equal(10, TestEnv.Cmd(s, "THEME_HERO_DRAW", Args("id", 805, "num", 10)).QueryIntArray("cards").Length);
            Assert.Equal(0, role.GetItemNum(3001));

            // Diamonds pay next; the featured hero (66) comes at its pity of 120.
            var theme = role.GetTheme<ThemeHeroDraw>(805);
            // From 115, ten draws pass 120, so the pity hero 66 must appear. The 2700 of 1002 pays
            // for exactly this ten-draw.
            theme.ProgValue = 115;
            role.AddItem(1002, 2700, "test");
            int[] cards = TestEnv.Cmd(s, "THEME_HERO_DRAW", Args("id", 805, "num", 10)).QueryIntArray("cards");
            Assert.Contains(66, cards);
            Assert.Equal(0, role.GetItemNum(1002));
            Assert.Equal(10, theme.DailyDrawTimes);
            // Heroes count 1 free + 10 from items + 10 from diamonds = 21.
            Assert.Equal(21, role.UnitContainer.Heroes.Count);
            // No 3001 or 1002 is left, so a further ten-draw fails with NotEnough_Diamond.
            Assert.Equal(CodeDef.NotEnough_Diamond, Err(TestEnv.Cmd(s, "THEME_HERO_DRAW", Args("id", 805, "num", 10))));
        }

        [Fact]
        public void RankThumbUpToItsTimes()
        {
            var (s, role) = Login();
            for (int i = 0; i < CommonConfig.ThemeRankThumbTimes; i++)
            {
                Assert.True(TestEnv.Cmd(s, "THEME_RANK_THUMB", Args("id", 806)).IsSuccess());
            }
            // Each thumb pays 30 of item 1002, so the total is 30 times the allowed count.
            Assert.Equal(30 * CommonConfig.ThemeRankThumbTimes, role.GetItemNum(1002));
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "THEME_RANK_THUMB", Args("id", 806))));
            // Theme 801 is not a theme that can be thumbed, so the reply is Activity_Over.
            Assert.Equal(CodeDef.Activity_Over, Err(TestEnv.Cmd(s, "THEME_RANK_THUMB", Args("id", 801))));
        }

        [Fact]
        public void WishDrawSetDrawAndTimesReward()
        {
            var (s, role) = Login();
            // Drawing before a wish is set fails, and so does setting hero 999, which is not in
            // the pool.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_WISH_DRAW", Args("id", 807, "num", 1))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_WISH_DRAW_SET", Args("id", 807, "wish", 999))));
            Assert.True(TestEnv.Cmd(s, "THEME_WISH_DRAW_SET", Args("id", 807, "wish", 131)).IsSuccess());

            // One draw succeeds with no 3003 held, so the first draw is free.
            DData one = TestEnv.Cmd(s, "THEME_WISH_DRAW", Args("id", 807, "num", 1));
            Assert.Single(one.QueryIntArray("cards"));
            role.AddItem(3003, 10, "test");
            DData ten = TestEnv.Cmd(s, "THEME_WISH_DRAW", Args("id", 807, "num", 10));
            Assert.Equal(10, ten.QueryIntArray("keys").Length);
            Assert.Equal(3004, ten.QueryInt("item"));
            // Each of the 11 draws gives 10 of 3004, making 110, and the reply names 3004 under
            // "item".
            Assert.Equal(110, role.GetItemNum(3004));
            var theme = role.GetTheme<ThemeWishDraw>(807);
            // ProgValue3 counts all 11 draws, and the same 11 is posted as the role's rank score.
            Assert.Equal(11, theme.ProgValue3);
            // Entry 2 is sure to have come by the fifth draw.
            Assert.True(theme.CheckFirstItemGuard(2));
            Assert.Equal(11, Api.Rank.Service.Around(2, 807, theme.StartTime, role.Guid, 0, 0).Single().Score);

            // At its pity (60) the wished hero comes, and the next pity is 40 to 50.
            theme.ProgValue2 = 59;
            // FreeDraw is set and one 3003 is added so the 60th draw can be paid for. That draw
            // then yields wished hero 131 first.
            theme.FreeDraw = true;
            role.AddItem(3003, 1, "test");
            DData pity = TestEnv.Cmd(s, "THEME_WISH_DRAW", Args("id", 807, "num", 1));
            Assert.Equal(131, pity.QueryIntArray("keys")[0]);
            Assert.InRange(theme.NextGuardTimes, 40, 50);

            // 12 draws so far reach the 10-draw tier, which pays one 3061.
            Assert.True(TestEnv.Cmd(s, "THEME_WISH_TIMES_REWARD", Args("id", 807, "times", 10)).IsSuccess());
            Assert.Equal(1, role.GetItemNum(3061));
            Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(s, "THEME_WISH_TIMES_REWARD", Args("id", 807, "times", 10))));
            // The 50-draw tier is above the 12 draws made, so the reply is Activity_NotFinish.
            Assert.Equal(CodeDef.Activity_NotFinish, Err(TestEnv.Cmd(s, "THEME_WISH_TIMES_REWARD", Args("id", 807, "times", 50))));
        }

        [Fact]
        public void ShapeDrawCountsInItsGroup()
        {
            var (s, role) = Login();
            Assert.True(TestEnv.Cmd(s, "THEME_WISH_DRAW_SET", Args("id", 808, "wish", 133)).IsSuccess());
            role.AddItem(3005, 10, "test");
            // Shape draws also accept only 1 or 10 at a time.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_SHAPE_DRAW", Args("id", 808, "num", 3))));
            DData reply = TestEnv.Cmd(s, "THEME_SHAPE_DRAW", Args("id", 808, "num", 10));
            // Ten draws hold the ten-draw prize (entry 1) at least once.
            Assert.Contains(1, reply.QueryIntArray("cards"));
            Assert.Equal(0, role.GetItemNum(3005));
            // Ten draws use all ten 3005 and give 10 of 3006 each.
            Assert.Equal(100, role.GetItemNum(3006));
            // The draws are also counted on theme 809, which shares the draw group with 808.
            Assert.Equal(10, role.GetTheme(809).ProgValue);
        }

        [Fact]
        public void ThroneAssignmentSetAndGetWithItsIncome()
        {
            var (s, role) = Login();
            role.ShapeContainer.Add(201);
            role.Thrones.Add(new ThroneEns { ClassId = 301 });
            // With nothing assigned, collecting gives Activity_NoProduct.
            Assert.Equal(CodeDef.Activity_NoProduct, Err(TestEnv.Cmd(s, "THEME_ASSIGN_GET", Args("id", 810))));
            Assert.True(TestEnv.Cmd(s, "THEME_ASSIGN_SET", Args("id", 810, "at", false, "items", new[] { 100, 201 })).IsSuccess());
            Assert.True(TestEnv.Cmd(s, "THEME_ASSIGN_SET", Args("id", 810, "at", true, "items", new[] { 301 })).IsSuccess());
            // With "at" true the list must hold thrones, so shape 201 is refused. With "at" false,
            // the unowned 999 is refused.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_ASSIGN_SET", Args("id", 810, "at", true, "items", new[] { 201 }))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_ASSIGN_SET", Args("id", 810, "at", false, "items", new[] { 999 }))));

            // Seats 100, 201 and throne 301 make 60 + 120 + 360 an hour.
            TestEnv.SetGameNow(DateMgr.Game.GetTimeDesc(role.GetTheme<ThemeAssign>(810).BalanceTime + 3600));
            Assert.True(TestEnv.Cmd(s, "THEME_ASSIGN_GET", Args("id", 810)).IsSuccess());
            Assert.Equal(540, role.GetItemNum(3007));
            // Collecting also adds 1 to theme 833.
            Assert.Equal(1, role.GetTheme(833).ProgValue);
        }

        [Fact]
        public void CollectionBookBattleKeepsTheChapter()
        {
            var (s, role) = Login();
            // The reply carries "seed" as 0. The -1 default would show that the key was missing.
            Assert.Equal(0L, TestEnv.Cmd(s, "THEME_DISPLAY_BATTLE", Args("id", 811, "cond", 2)).QueryLong("seed", -1));
            Assert.Equal(811, role.Player.Other.QueryInt("ThemeDisplay"));
            // Theme and chapter are saved in the player's Other data, so the battle result can be
            // matched to them.
            Assert.Equal(2, role.Player.Other.QueryInt("ThemeDisplayBaseChapterConfig"));
            // Chapter 9 is not configured for theme 811.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_DISPLAY_BATTLE", Args("id", 811, "cond", 9))));
        }

        [Fact]
        public void PresentSelectBeforeAnyClaim()
        {
            var (s, role) = Login();
            Assert.True(TestEnv.Cmd(s, "THEME_PERSENT_SELECT", Args("id", 812, "no", 1, "group", 2)).IsSuccess());
            Assert.Equal(2, role.GetTheme<ThemePresent>(812).GetDrawBonus(1));
            // Group 9 is not a choice for slot 1.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_PERSENT_SELECT", Args("id", 812, "no", 1, "group", 9))));
            // Once any slot is claimed, choices are locked, and further changes return
            // Theme_Bonus_CantChange.
            role.GetTheme(812).SetBonused(2);
            Assert.Equal("Theme_Bonus_CantChange", Err(TestEnv.Cmd(s, "THEME_PERSENT_SELECT", Args("id", 812, "no", 1, "group", 1))));
        }
    }
}

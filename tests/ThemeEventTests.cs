/*
 * Drives the theme activity commands end to end for roles logged in through Login, Err and Args,
 * which are brought in from ThemeTests. Each test grants the items it needs, sends commands by
 * name, and checks the refusal codes, the items and the theme counters that change. Many flows
 * must run in order: a start or play command hands back a seed, and the later jump, balance or
 * prop command must echo that seed. Validator tests call ThemeComponent checks directly, and a
 * null result from a check means a pass.
 */
using System.Collections.Generic;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;
using static Tests.ThemeTests;

namespace Tests
{
    /// <summary>
    /// The theme commands of ThemeComponentSystem.Events.cs and .MiniGames.cs, and the latter's
    /// validators, for a logged-in role.
    /// </summary>
    public class ThemeEventTests
    {
        [Fact]
        public void PresentDrawGivesTheChosenGroupAndPays()
        {
            var (s, role) = Login();
            // Without the draw item the draw is refused and no slot is claimed.
            Assert.Equal(CodeDef.NotEnough_Item, Err(TestEnv.Cmd(s, "THEME_PERSENT_DRAW", Args("id", 812))));
            // A refused draw must leave the draw count at 0, so a failed cost check claims
            // nothing.
            Assert.Equal(0, role.GetTheme<ThemePresent>(812).GetDrawCount());

            role.AddItem(3020, 3, "test");
            // The group has to be chosen before drawing. After it is chosen, each draw is expected
            // to pay out 3022, and the two draws together use up all three 3020 given.
            TestEnv.Cmd(s, "THEME_PERSENT_SELECT", Args("id", 812, "no", 1, "group", 2));
            foreach (int _ in new[] { 1, 2 })
            {
                DData reply = TestEnv.Cmd(s, "THEME_PERSENT_DRAW", Args("id", 812));
                Assert.Equal(3022, reply.QueryInt("item"));
            }
            Assert.Equal(new[] { 1, 2 }, role.GetTheme(812).Bonused.OrderBy(n => n));
            Assert.Equal(0, role.GetItemNum(3020));
            Assert.Equal(4, role.GetItemNum(3022));
            // Once slots 1 and 2 are both in Bonused, a third draw is refused as all bonused.
            Assert.Equal(CodeDef.Activity_AllBonused, Err(TestEnv.Cmd(s, "THEME_PERSENT_DRAW", Args("id", 812))));
        }

        [Fact]
        public void TohnoTowerBattleJumpAndWipe()
        {
            var (s, role) = Login();
            role.AddItem(131, 3, "test");
            // Stage 3 is locked before stage 1 is cleared, and stage 9 is outside the theme's
            // rows, so the two refusals differ.
            Assert.Equal(CodeDef.Activity_Locked, Err(TestEnv.Cmd(s, "THEME_TOHNOTOWER_BATTLE", Args("id", 813, "no", 3))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_TOHNOTOWER_BATTLE", Args("id", 813, "no", 9))));
            long seed = TestEnv.Cmd(s, "THEME_TOHNOTOWER_BATTLE", Args("id", 813, "no", 1)).QueryLong("seed");
            // The jump must echo the seed from the battle command. A result of 1 with positive
            // damage counts as a win.
            DData jump = TestEnv.Cmd(s, "THEME_TOHNOTOWER_BATTLE_JUPM", Args("id", 813, "no", 1, "seed", seed));
            Assert.Equal(1, jump.QueryInt("result"));
            Assert.True(jump.QueryLong("checkDamage") > 0);
            // A battle is fought once.
            Assert.Equal(CodeDef.Battle_NotMatch, Err(TestEnv.Cmd(s, "THEME_TOHNOTOWER_BATTLE_JUPM", Args("id", 813, "no", 1, "seed", seed))));
            // Setting ProgValue2 to 10 is expected to use up the battle count, so a new battle is
            // refused by that code.
            role.GetTheme(813).ProgValue2 = 10;
            Assert.Equal("Theme_TohnoTower_NoBattleCount", Err(TestEnv.Cmd(s, "THEME_TOHNOTOWER_BATTLE", Args("id", 813, "no", 1))));

            // The first sweep is free, the next costs 50 diamonds.
            Assert.True(TestEnv.Cmd(s, "THEME_TOHNOTOWER_WIPE", Args("id", 813, "no", 2)).IsSuccess());
            // The free sweep is expected to give two 3031 and to move the linked theme 834 forward
            // by one.
            Assert.Equal(2, role.GetItemNum(3031));
            Assert.Equal(1, role.GetTheme(834).ProgValue);
            Assert.Equal(CodeDef.NotEnough_Diamond, Err(TestEnv.Cmd(s, "THEME_TOHNOTOWER_WIPE", Args("id", 813, "no", 1))));
            role.AddItem(1002, 50, "test");
            Assert.True(TestEnv.Cmd(s, "THEME_TOHNOTOWER_WIPE", Args("id", 813, "no", 1)).IsSuccess());
            // The paid sweep is expected to spend all 50 of the 1002 added, leaving none.
            Assert.Equal(0, role.GetItemNum(1002));
            Assert.Equal(CodeDef.Activity_Locked, Err(TestEnv.Cmd(s, "THEME_TOHNOTOWER_WIPE", Args("id", 813, "no", 3))));
        }

        [Fact]
        public void RedPacketSentAndGrabbedUntilItsSharesAreGone()
        {
            var (s, sender) = Login();
            Assert.Equal(CodeDef.NotEnough_Item, Err(TestEnv.Cmd(s, "THEME_RED_PACKET_SEND", Args("id", 814, "p1", 3501, "p2", 1, "p3", 3))));
            sender.AddItem(3501, 1, "test");
            // A packet of 2 shares is refused while 3 is accepted with the same item, so the share
            // count is checked against the theme.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_RED_PACKET_SEND", Args("id", 814, "p1", 3501, "p2", 1, "p3", 2))));
            // A packet of three shares: the sender takes the first.
            DData sent = TestEnv.Cmd(s, "THEME_RED_PACKET_SEND", Args("id", 814, "p1", 3501, "p2", 1, "p3", 3));
            string unique = sent.QueryString("unique");
            Assert.Equal(0, sender.GetItemNum(3501));
            // The share amount the sender receives is returned as num and is the sender's only
            // 1002, so the two must match.
            Assert.Equal(sent.QueryInt("num"), sender.GetItemNum(1002));
            Assert.Single(sender.Daily.RedPacketDailyHistory);

            long total = sender.GetItemNum(1002);
            foreach (int _ in new[] { 1, 2 })
            {
                var (other, grabber) = Login();
                DData got = TestEnv.Cmd(other, "THEME_RED_PACKET_REWARD", Args("id", 814, "p1", unique, "p2", true));
                Assert.True(got.QueryInt("num") > 0);
                // Each grabber starts without 1002, so its count is its own share. A second grab
                // by the same role is refused as already taken.
                total += grabber.GetItemNum(1002);
                Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(other, "THEME_RED_PACKET_REWARD", Args("id", 814, "p1", unique, "p2", true))));
            }
            // The sender's share and the two grabbers' shares must add up to 100 for the whole
            // packet.
            Assert.Equal(100, total);
            var (late, _) = Login();
            // A fourth role finds all three shares taken, while an unknown packet id is refused as
            // a data error.
            Assert.Equal(CodeDef.Activity_AllBonused, Err(TestEnv.Cmd(late, "THEME_RED_PACKET_REWARD", Args("id", 814, "p1", unique, "p2", true))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(late, "THEME_RED_PACKET_REWARD", Args("id", 814, "p1", "nope", "p2", true))));
        }

        [Fact]
        public void BossRisePlayAndBalanceWithItsRank()
        {
            var (s, role) = Login();
            role.AddItem(131, 9, "test");
            // A theme id that the command does not serve is refused before any battle starts.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "BOSS_RISE_PLAY", Args("id", 999))));
            DData play = TestEnv.Cmd(s, "BOSS_RISE_PLAY", Args("id", 815, "burdensBit", 6));
            Assert.True(play.QueryLong("seed") > 0);
            long damage = play.QueryLong("checkDamage");
            DData balance = TestEnv.Cmd(s, "BOSS_RISE_BALANCE_GAME", Args("id", 815, "isJump", true));
            // Burdens 1 and 2 add 0.5 and 1.0 of the damage.
            int score = (int)(damage * 2.5f / 200000);
            Assert.True(score > 0, damage.ToString());
            Assert.Equal(score, balance.QueryInt("p1"));
            Assert.True(balance.QueryBoolean("p3"));
            Assert.NotNull(balance.QueryData("team"));
            // Settling the game is expected to raise theme 816 by one and to post the score to the
            // rank of 815 under its RankDate.
            Assert.Equal(1, role.GetTheme(816).ProgValue);
            var rank = new ThemeRankHandler(ThemesConfigCategory.Instance.Get(815));
            Assert.Equal(score, Api.Rank.Service.Around(4, 815, rank.RankDate, role.Guid, 0, 0).Single().Score);
            // The battle was settled.
            Assert.Equal(ErrType.Battle_Data_Expired, Err(TestEnv.Cmd(s, "BOSS_RISE_BALANCE_GAME", Args("id", 815))));
        }

        [Fact]
        public void ChainGroupHeroBoostAndCustomGift()
        {
            var (s, role) = Login();
            // Both setting a custom gift and buying from theme 817 are refused with no selection
            // made, before any group is chosen.
            Assert.Equal("Theme_Gift_NoSelected", Err(TestEnv.Cmd(s, "CUSTOMGIFT_SET", Args("id", 817, "no", 1, "list", new[] { 1, 131 }))));
            Assert.Equal("Theme_Gift_NoSelected", Err(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 817, "no", 1, "num", 1))));
            // Only a group of the theme's rows can be chosen.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "CHAIN_GROUP_SELECT", Args("id", 817, "g", 0))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "CHAIN_GROUP_SELECT", Args("id", 817, "g", 9))));
            // Group 1 is accepted and recorded, and any later choice is refused, so the choice is
            // made only once.
            Assert.True(TestEnv.Cmd(s, "CHAIN_GROUP_SELECT", Args("id", 817, "g", 1)).IsSuccess());
            Assert.Equal(1, role.GetTheme<ThemeChainGift>(817).SelectGroup);
            Assert.Equal("Theme_Gift_GroupSelected", Err(TestEnv.Cmd(s, "CHAIN_GROUP_SELECT", Args("id", 817, "g", 2))));

            role.AddItem(1002, 120, "test");
            Assert.Equal("Theme_Gift_NoSelected", Err(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 818, "no", 1, "num", 1))));
            // With group 1 chosen, row 2 of 817 cannot be bought. Theme 818 stays refused until a
            // unit is chosen for it.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 817, "no", 2, "num", 1))));
            Assert.True(TestEnv.Cmd(s, "HERO_BOOST_SELECT", Args("id", 818, "unit", 132)).IsSuccess());
            Assert.True(TestEnv.Cmd(s, "THEME_SHOP", Args("id", 818, "no", 1, "num", 1)).IsSuccess());
            // The purchase is expected to give 30 of 11132 for the chosen unit 132.
            Assert.Equal(30, role.GetItemNum(11132));
            Assert.Equal(132, role.GetTheme<ThemeHeroBoostGift>(818).SelectUnit);
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "HERO_BOOST_SELECT", Args("id", 818, "unit", 999))));

            Assert.True(TestEnv.Cmd(s, "CUSTOMGIFT_SET", Args("id", 820, "no", 1, "list", new[] { 1, 132, 2, 3052 })).IsSuccess());
            // The list is read as pairs of slot and choice, so 1, 132, 2, 3052 becomes slot 1 to
            // 132 and slot 2 to 3052 for row 1.
            Assert.Equal(new Dictionary<int, int> { [1] = 132, [2] = 3052 }, role.GetTheme<ThemeCustomGift>(820).Custom[1]);
            // An unknown choice and a missing list are both data errors, and row 2 is refused
            // because it takes no custom choices.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "CUSTOMGIFT_SET", Args("id", 820, "no", 1, "list", new[] { 1, 999 }))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "CUSTOMGIFT_SET", Args("id", 820, "no", 1))));
            Assert.Equal("GiftPack_NotCustom", Err(TestEnv.Cmd(s, "CUSTOMGIFT_SET", Args("id", 820, "no", 2, "list", new[] { 1, 131 }))));
            TestEnv.Cmd(s, "THEME_SHOP", Args("id", 820, "no", 1, "num", 1));
            // The purchase is expected to deliver exactly the set choices: one 3052 and one unit
            // 132.
            Assert.Equal((1, 1), (role.GetItemNum(3052), role.UnitContainer.Values.Count(u => u.UnitId == 132)));
            // After the row is bought, its choices can no longer be changed.
            Assert.Equal(CodeDef.Activity_Purchased, Err(TestEnv.Cmd(s, "CUSTOMGIFT_SET", Args("id", 820, "no", 1, "list", new[] { 1, 131 }))));
        }

        [Fact]
        public void RedPacketRainOnce()
        {
            var (s, role) = Login();
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "REDPACKETRAIN_REWARD", Args("id", 819, "t", 9, "n", 3))));
            // Type 9 is refused. For type 1 with n of 20, the reply holds 8 result ids.
            int[] result = TestEnv.Cmd(s, "REDPACKETRAIN_REWARD", Args("id", 819, "t", 1, "n", 20)).QueryIntArray("result");
            Assert.Equal(8, result.Length);
            // Each id of 1 is worth 5 and any other id 50, so for example results of six 1s and
            // two 2s give 6*5 + 2*50 = 130.
            Assert.Equal(result.Sum(id => id == 1 ? 5 : 50), role.GetItemNum(1002));
            // One play uses the rain, and a second is refused as over.
            Assert.Equal(CodeDef.Activity_Over, Err(TestEnv.Cmd(s, "REDPACKETRAIN_REWARD", Args("id", 819, "t", 1, "n", 3))));
        }

        [Fact]
        public void SpringExchangeAndExchangeBuy()
        {
            var (s, role) = Login();
            Assert.Equal(CodeDef.NotEnough_Item, Err(TestEnv.Cmd(s, "SPRING_EXCHANGE", Args("id", 821))));
            // Buying a missing cost item is refused before its allowed day.
            Assert.Equal("Hero_Bonus_Time", Err(TestEnv.Cmd(s, "SPRING_EXCHANGE_BUY", Args("id", 821, "item", 3201))));

            // From its twelfth day a missing cost item sells for 500 diamonds.
            TestEnv.SetGameNow("2026-12-21 12:00:00");
            role.AddItem(1002, 500, "test");
            // An item that is not a cost of the exchange is refused as not existing. A cost item
            // sells once and is then sold out.
            Assert.Equal("Item_NoExist", Err(TestEnv.Cmd(s, "SPRING_EXCHANGE_BUY", Args("id", 821, "item", 9999))));
            Assert.True(TestEnv.Cmd(s, "SPRING_EXCHANGE_BUY", Args("id", 821, "item", 3201)).IsSuccess());
            Assert.Equal(CodeDef.Activity_Shopout, Err(TestEnv.Cmd(s, "SPRING_EXCHANGE_BUY", Args("id", 821, "item", 3201))));

            role.AddItem(3202, 2, "test");
            Assert.True(TestEnv.Cmd(s, "SPRING_EXCHANGE", Args("id", 821)).IsSuccess());
            Assert.Equal(1, role.GetItemNum(3203));
            // The exchange is expected to use up both costs, the bought 3201 and the two 3202, and
            // to give one 3203. A second exchange is refused.
            Assert.Equal(0, role.GetItemNum(3201) + role.GetItemNum(3202));
            Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(s, "SPRING_EXCHANGE", Args("id", 821))));
        }

        [Fact]
        public void HalloweenDivinationDrawAndDrawRank()
        {
            var (s, role) = Login();
            // The fortune (ProgValue) names the reward row.
            role.GetTheme(823).ProgValue = 9;
            // A fortune of 9 has no reward row, so the divination is refused. A fortune of 2 gives
            // two 3105 in a single bonus entry.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "HALLOWEEN_DIVINATION", Args("id", 823))));
            role.GetTheme(823).ProgValue = 2;
            DData divination = TestEnv.Cmd(s, "HALLOWEEN_DIVINATION", Args("id", 823));
            Assert.Equal(2, role.GetItemNum(3105));
            Assert.Equal(3105, divination.QueryDataArray("bonus").Single().QueryInt("id"));
            Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(s, "HALLOWEEN_DIVINATION", Args("id", 823))));

            Assert.Equal(CodeDef.NotEnough_Item, Err(TestEnv.Cmd(s, "HALLOWEEN_DRAW", Args("id", 822, "num", 3))));
            role.AddItem(3102, 3, "test");
            DData draw = TestEnv.Cmd(s, "HALLOWEEN_DRAW", Args("id", 822, "num", 3));
            // The draw reply lists this role alone, matched by Guid.
            Assert.Equal(role.Guid, draw.QueryDataArray("list").Single().QueryString("guid"));
            Assert.Equal(3, role.GetItemNum(3103) + role.GetItemNum(3104));
            // Three draws are expected to give three 3101 and three items drawn from 3103 or 3104.
            // They are also counted in ProgValue3 and in the daily HalloweenDraw record.
            Assert.Equal(3, role.GetItemNum(3101));
            Assert.Equal(3, role.GetTheme(822).ProgValue3);
            Assert.Equal(3, role.Daily.Records[CountKind.HalloweenDraw]);
            // The rank command is refused for theme 822.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "HALLOWEEN_DRAW_RANK", Args("id", 822))));
        }

        [Fact]
        public void BossRelayBuyStartAndJump()
        {
            var (s, role) = Login();
            role.AddItem(1002, 400, "test");
            Assert.True(TestEnv.Cmd(s, "THEME_BOSS_RELAY_BUY", Args("id", 824, "num", 2)).IsSuccess());
            // Buying 2 times is recorded in BuyTimes, and a request for 9 is over the limit and
            // refused.
            Assert.Equal(2, role.GetTheme<BossRelayBattle>(824).BuyTimes);
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "THEME_BOSS_RELAY_BUY", Args("id", 824, "num", 9))));

            Assert.Equal("Team_Cant_Empty", Err(TestEnv.Cmd(s, "THEME_BOSS_RELAY_START", Args("id", 824))));
            // Teams 1 and 4 are filled so that the relay has two teams. With none set, the start
            // is refused.
            role.Teams[1] = new RoleTeam { Heroes = new List<int> { 131, 132 } };
            role.Teams[4] = new RoleTeam { Heroes = new List<int> { 133 } };
            long seed = TestEnv.Cmd(s, "THEME_BOSS_RELAY_START", Args("id", 824)).QueryLong("seed");
            // A seed one off from the one handed out does not match the battle and is refused.
            Assert.Equal(CodeDef.Battle_NotMatch, Err(TestEnv.Cmd(s, "THEME_BOSS_RELAY_JUMP", Args("theme", 824, "seed", seed + 1))));
            DData jump = TestEnv.Cmd(s, "THEME_BOSS_RELAY_JUMP", Args("theme", 824, "seed", seed));
            // Both teams fought the boss in turn: their damage adds up, is ranked, and the battle counts.
            Assert.True(jump.QueryLong("checkDamage") > jump.QueryData("logDb").QueryLong("damage"));
            var rank = new ThemeRankHandler(ThemesConfigCategory.Instance.Get(824));
            Assert.Equal(jump.QueryLong("checkDamage"), Api.Rank.Service.Around(6, 824, rank.RankDate, role.Guid, 0, 0).Single().Score);
            Assert.Equal(1, role.GetTheme(824).ProgValue);
            DData late = TestEnv.Cmd(s, "THEME_BOSS_RELAY_JUMP", Args("theme", 0, "seed", seed));
            Assert.Equal(CodeDef.Data_Error, Err(late));
            // After the jump the relay battle is gone, so a later call finds no battle. With theme
            // 0 it is refused as a data error.
            Assert.Null(role.Player.GetBattle(BattleType.BossRelay));
        }

        [Fact]
        public void JumpMapAutoPlay()
        {
            var (s, role) = Login();
            TestEnv.Peak();
            TestEnv.Pump();
            // Theme 999 is refused as over before any play is counted.
            Assert.Equal(CodeDef.Activity_Over, Err(TestEnv.Cmd(s, "JUMPMAPGAME_AUTO", Args("id", 999))));
            for (int i = 0; i < CommonConfig.MiniGameDailyTimes; i++)
            {
                DData reply = TestEnv.Cmd(s, "JUMPMAPGAME_AUTO", Args("id", 825));
                Assert.InRange(reply.QueryInt("s"), 100, 200);
                // Each auto play scores between 100 and 200 and reports the best score so far as
                // s1.
                Assert.Equal(role.GetTheme<ThemeJumpMapGame>(825).MaxScore1, reply.QueryInt("s1"));
            }
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "JUMPMAPGAME_AUTO", Args("id", 825))));
            var theme = role.GetTheme<ThemeJumpMapGame>(825);
            // The rank score at the theme's StartTime must match the best score held on the theme.
            Assert.Equal(theme.MaxScore1, Api.Rank.Service.Around(7, 825, theme.StartTime, role.Guid, 0, 0).Single().Score);
            // The plays of the day start afresh the next day.
            TestEnv.MoveTo("2026-12-11 12:00:00");
            // Moving the clock to the next day is expected to reset the join count and the daily
            // score.
            Assert.Equal((0, 0), (theme.JoinTimes, theme.DailyScore1));
            Assert.True(TestEnv.Cmd(s, "JUMPMAPGAME_AUTO", Args("id", 825)).IsSuccess());
        }

        [Fact]
        public void MergeBigWatermelonRunsPropsStarsAndAuto()
        {
            var (s, role) = Login();
            var theme = role.GetTheme<ThemeMergeBigWatermelon>(826);
            // Level 2 is locked until level 1 is cleared.
            Assert.Equal(CodeDef.Activity_Locked, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_START", Args("id", 826, "level", 2))));
            long seed = TestEnv.Cmd(s, "MERGEBIGWATERMELON_START", Args("id", 826, "level", 1)).QueryLong("seed");
            // A fair score for a minute's play counts; the run is then over.
            DData fair = TestEnv.Cmd(s, "MERGEBIGWATERMELON_BALANCE", Args("id", 826, "lv", 1, "seed", seed, "score", 500, "realStartTime", DateMgr.Game.Now - 60, "realTime", 60f));
            Assert.True(fair.QueryBoolean("accepted"));
            Assert.Equal(500, theme.MaxScore1);
            // The run ends after the first balance, so a second one with the same seed is refused,
            // and the best score stays 500.
            Assert.False(TestEnv.Cmd(s, "MERGEBIGWATERMELON_BALANCE", Args("id", 826, "lv", 1, "seed", seed, "score", 900, "realStartTime", DateMgr.Game.Now - 60, "realTime", 60f)).QueryBoolean("accepted"));

            Assert.True(TestEnv.Cmd(s, "MERGEBIGWATERMELON_STAR_REWARD", Args("id", 826, "lv", 1)).IsSuccess());
            Assert.Equal(1, role.GetItemNum(3601));
            // The star reward for level 1 gives one 3601, and level 9 is not a level of the theme.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_STAR_REWARD", Args("id", 826, "lv", 9))));

            // Props of a run: one use each, bought at 20 diamonds up to twice.
            role.AddItem(1002, 140, "test");
            seed = TestEnv.Cmd(s, "MERGEBIGWATERMELON_START", Args("id", 826, "level", 1)).QueryLong("seed");
            // A shakePropTimes of 0 after the first use means each run has one free use, and a
            // second use is refused.
            Assert.Equal(0, TestEnv.Cmd(s, "MERGEBIGWATERMELON_PROP_USE", Args("id", 826, "type", 1, "seed", seed)).QueryInt("shakePropTimes"));
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_PROP_USE", Args("id", 826, "type", 1, "seed", seed))));
            // A seed that does not match the current run is refused before anything is charged.
            Assert.Equal(CodeDef.Battle_NotMatch, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_PROP_BUY", Args("id", 826, "type", 1, "seed", 1L))));
            TestEnv.Cmd(s, "MERGEBIGWATERMELON_PROP_BUY", Args("id", 826, "type", 1, "seed", seed));
            DData bought = TestEnv.Cmd(s, "MERGEBIGWATERMELON_PROP_BUY", Args("id", 826, "type", 1, "seed", seed));
            Assert.Equal(2, bought.QueryInt("shakePropTimes"));
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_PROP_BUY", Args("id", 826, "type", 1, "seed", seed))));
            // A score no one can make in a minute is refused.
            DData cheat = TestEnv.Cmd(s, "MERGEBIGWATERMELON_BALANCE", Args("id", 826, "lv", 1, "seed", seed, "score", 1000000, "realStartTime", DateMgr.Game.Now - 60, "realTime", 60f));
            Assert.False(cheat.QueryBoolean("accepted"));
            Assert.Equal(500, theme.MaxScore1);

            // Auto play is refused until times are bought. A purchase of 2 sets BuyTimes to 2, and
            // a request for 20 is over the limit.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_AUTO", Args("id", 826))));
            Assert.True(TestEnv.Cmd(s, "MERGEBIGWATERMELON_BUY", Args("id", 826, "num", 2)).IsSuccess());
            Assert.Equal(2, theme.BuyTimes);
            Assert.Equal(CodeDef.Activity_NoTimes, Err(TestEnv.Cmd(s, "MERGEBIGWATERMELON_BUY", Args("id", 826, "num", 20))));
            TestEnv.Cmd(s, "MERGEBIGWATERMELON_START", Args("id", 826, "level", 1));
            DData auto = TestEnv.Cmd(s, "MERGEBIGWATERMELON_AUTO", Args("id", 826));
            Assert.InRange(auto.QueryInt("s"), 500, 1000);
            // Auto play scores between 500 and 1000, ends the run so that Seed returns to 0, and
            // raises ProgValue to 4.
            Assert.Equal(0L, theme.Seed);
            Assert.Equal(4, theme.ProgValue);
        }

        [Fact]
        public void NewSpringSignDailyWithCatchUpAndSteps()
        {
            var (s, role) = Login();
            var theme = role.GetTheme<ThemeNewSpringSign>(827);
            // Today is day 1; day 0 needs a catch-up.
            Assert.True(TestEnv.Cmd(s, "NEWSPRINGSIGN_DAILY", Args("id", 827, "d", 1)).IsSuccess());
            Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(s, "NEWSPRINGSIGN_DAILY", Args("id", 827, "d", 1))));
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "NEWSPRINGSIGN_DAILY", Args("id", 827, "d", 0))));
            // Day 0 is refused both as a plain sign and as a catch-up while Retroactive is 0.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "NEWSPRINGSIGN_DAILY", Args("id", 827, "d", 0, "isr", true))));
            theme.Retroactive = 1;
            Assert.True(TestEnv.Cmd(s, "NEWSPRINGSIGN_DAILY", Args("id", 827, "d", 0, "isr", true)).IsSuccess());
            // A catch-up uses one Retroactive, and the two signs together give two 3401.
            Assert.Equal(0, theme.Retroactive);
            Assert.Equal(2, role.GetItemNum(3401));

            // The step reward for day 5 stays refused until days 2, 3 and 4 are signed, each with
            // the game clock set to that day.
            Assert.Equal(CodeDef.Data_Error, Err(TestEnv.Cmd(s, "NEWSPRINGSIGN_STEP", Args("id", 827, "d", 5))));
            foreach (int day in new[] { 2, 3, 4 })
            {
                TestEnv.SetGameNow($"2026-12-{9 + day} 12:00:00");
                Assert.True(TestEnv.Cmd(s, "NEWSPRINGSIGN_DAILY", Args("id", 827, "d", day)).IsSuccess());
            }
            Assert.True(TestEnv.Cmd(s, "NEWSPRINGSIGN_STEP", Args("id", 827, "d", 5)).IsSuccess());
            Assert.Equal(1, role.GetItemNum(3402));
            // The step is expected to give one 3402 and cannot be claimed twice.
            Assert.Equal(CodeDef.Activity_Bonused, Err(TestEnv.Cmd(s, "NEWSPRINGSIGN_STEP", Args("id", 827, "d", 5))));
        }

        [Fact]
        public void AnniversaryAndAssignmentValidators()
        {
            var (_, role) = Login();
            ThemeComponent themes = ThemeComponent.Instance;
            var game = role.GetTheme<AnniversaryGame>(828);
            // A start is refused until a camp is set. With camp 1, a plain start passes, but a
            // sweep is refused.
            Assert.Equal(CodeDef.Theme_AnniversaryGame_NoCamp, themes.CheckAnniversaryGameStart(game, false));
            game.Camp = 1;
            Assert.Null(themes.CheckAnniversaryGameStart(game, false));
            Assert.Equal(CodeDef.Theme_AnniversaryGame_CantSweep, themes.CheckAnniversaryGameStart(game, true));
            game.BattleUse = AnniversaryGame.DailyBattles;
            // Once BattleUse reaches DailyBattles, no more battles are allowed that day.
            Assert.Equal(CodeDef.Daily_Boss_Challenged, themes.CheckAnniversaryGameStart(game, false));

            // With no damage dealt, target 1 is refused. After 1000 damage, target 1 passes,
            // target 2 is not yet reached, and target 9 is a data error.
            Assert.Equal(CodeDef.Theme_AnniversaaryBoss_Empty, themes.CheckAnniversaryGameTarget(game, 1, 100));
            game.BossDamage = 1000;
            Assert.Null(themes.CheckAnniversaryGameTarget(game, 1, 100));
            Assert.Equal(CodeDef.Activity_NotFinish, themes.CheckAnniversaryGameTarget(game, 2, 100));
            Assert.Equal(CodeDef.Data_Error, themes.CheckAnniversaryGameTarget(game, 9, 100));
            // Claiming all targets passes while target 1 is open and is refused after
            // SetBonused(1).
            Assert.Null(themes.CheckAnniversaryGameTargetAll(game, 100));
            game.SetBonused(1);
            Assert.Equal(CodeDef.Activity_Bonused, themes.CheckAnniversaryGameTargetAll(game, 100));

            foreach (int id in new[] { 829, 830 })
            {
                var seats = role.GetTheme<ThemeAssign>(id);
                // Theme 829 goes through the market check and 830 through the yummy check, and
                // both are expected to behave the same.
                string error = id == 829 ? themes.CheckMarketAssignGet(role, (MarketDisplay)seats) : themes.CheckYummyAssignGet(role, (YummyDisplay)seats);
                Assert.Equal(CodeDef.Activity_NoProduct, error);
                seats.Normal = new[] { 100 };
                // With one product in Normal and BalanceTime an hour back, the check passes and is
                // expected to set ProgValue to 60.
                seats.BalanceTime = DateMgr.Game.Now - 3600;
                error = id == 829 ? themes.CheckMarketAssignGet(role, (MarketDisplay)seats) : themes.CheckYummyAssignGet(role, (YummyDisplay)seats);
                Assert.Null(error);
                Assert.Equal(60, seats.ProgValue);
            }
        }

        [Fact]
        public void CarnivalValidators()
        {
            var (_, role) = Login();
            ThemeComponent themes = ThemeComponent.Instance;
            Theme draw = role.GetTheme(832);
            // A count of 0 is expected to give an empty string, unlike the null of a pass. A draw
            // of 2 is refused until two 3301 are held.
            Assert.Equal("", themes.CheckCarnivalDraw(role, draw, 0));
            Assert.Equal(CodeDef.NotEnough_Item, themes.CheckCarnivalDraw(role, draw, 2));
            role.AddItem(3301, 2, "test");
            Assert.Null(themes.CheckCarnivalDraw(role, draw, 2));

            var card = role.GetTheme<CarnivalCard>(831);
            // Level 2 is locked at the start, and level 1 passes.
            Assert.Equal(CodeDef.Activity_Locked, themes.CheckCarnivalCardStart(role, card, 2));
            Assert.Null(themes.CheckCarnivalCardStart(role, card, 1));
            card.Level = 2;
            card.JoinTimes = CarnivalCard.FreeTimes;
            // Level 3 is open after level 2, but it is refused once JoinTimes reaches FreeTimes.
            Assert.Equal(CodeDef.Activity_NoTimes, themes.CheckCarnivalCardStart(role, card, 3));
            card.JoinTimes = 0;
            // Auto play on level 3 is refused while Level is 2 and passes once Level is 3.
            Assert.Equal(CodeDef.Data_Error, themes.CheckCarnivalCardAuto(role, card, 3));
            card.Level = 3;
            Assert.Null(themes.CheckCarnivalCardAuto(role, card, 3));

            Assert.Null(themes.CheckCarnivalCardVerify(role, card, 1, 2));
            card.FinishedCards.Add(2);
            // Card 2 passes until it is in FinishedCards. After that, card 2 and the unknown card
            // 99 both give an empty string.
            Assert.Equal("", themes.CheckCarnivalCardVerify(role, card, 1, 2));
            Assert.Equal("", themes.CheckCarnivalCardVerify(role, card, 1, 99));
            Assert.Null(themes.CheckCarnivalCardBalance(role, card));
            card.Balanced = true;
            // Balancing passes once and gives an empty string after Balanced is set.
            Assert.Equal("", themes.CheckCarnivalCardBalance(role, card));

            Assert.Equal("", themes.CheckCarnivalCardBuy(role, card, 11));
            // A buy of 11 gives an empty string, and a buy of 1 is refused for diamonds until 50
            // of 1002 is added.
            Assert.Equal(CodeDef.NotEnough_Diamond, themes.CheckCarnivalCardBuy(role, card, 1));
            role.AddItem(1002, 50, "test");
            Assert.Null(themes.CheckCarnivalCardBuy(role, card, 1));
        }
    }
}

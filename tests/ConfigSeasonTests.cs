/*
 * Checks the season-event configs and the ChainTimer timelines built from them. These cover
 * camp-war city buffs and posts, and the anniversary game, camp war, god fall and train schedules.
 * They also cover the service, rank and product rules of god fall and train. Each timeline fact
 * moves the game clock, builds a fresh timer, reads its State, and restores DateMgr.Game.Offset to
 * 0 in a finally block. States are compared against the state helpers and constants, never against
 * raw numbers.
 */
using System;
using System.Collections.Generic;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    public class ConfigSeasonTests
    {
        public ConfigSeasonTests()
        {
            TestEnv.LoadConfigs();
        }

        /// <summary>
        /// Sets the game clock, starts a timer there and gives its state.
        /// </summary>
        private static int StateAt(string now, Func<ChainTimer> start)
        {
            TestEnv.SetGameNow(now);
            using ChainTimer timer = start();
            return timer.State;
        }

        /// <summary>
        /// CreateTimer results are started here, whereas StartServer already returns a running
        /// timer, so both kinds fit StateAt's delegate.
        /// </summary>
        private static ChainTimer Started(ChainTimer timer)
        {
            timer.Start();
            return timer;
        }

        [Fact]
        public void CampWarCityBuffsAndSurroundedRule()
        {
            var buffs = CampWarCityBuffConfigCategory.Instance;
            Assert.True(buffs.IsBattleConfigValid);
            Assert.Equal(new[] { 1, 3 }, buffs.GetBattleBuffIds(false));
            // Buff 2 joins the battle list only when the flag is true; buffs 1 and 3 are listed
            // either way.
            Assert.Equal(new[] { 1, 2, 3 }, buffs.GetBattleBuffIds(true));

            // City 10 touches base 1 and cities 11, 12; city 13 has no neighbours.
            var owners = new Dictionary<int, int> { [1] = 1, [11] = 3, [12] = 2 };
            // Cities missing from the map, such as 10 and 13, have no owner, and the lookup
            // returns null for them.
            Func<int, int?> owner = id => owners.TryGetValue(id, out int f) ? f : null;
            // With faction 4 on city 10, all its neighbours (1, 11, 12) belong to other factions,
            // so the check holds for a first argument of 2.
            Assert.True(CampWarCityBuffRule.IsActive(2, 10, 4, owner));
            Assert.False(CampWarCityBuffRule.IsActive(2, 10, 1, owner)); // a friendly neighbour
            // The same faction-1 case that fails for 2 holds for 1, so the two first arguments
            // test different conditions.
            Assert.True(CampWarCityBuffRule.IsActive(1, 10, 1, owner));
            Assert.False(CampWarCityBuffRule.IsActive(2, 11, 3, owner)); // neighbour 10 has no owner
            Assert.False(CampWarCityBuffRule.IsActive(2, 13, 4, owner));
            Assert.False(CampWarCityBuffRule.IsActive(1, 1, 1, owner)); // a base city
            // Faction 0 is never active, and a first argument of 3 fails even where 2 holds.
            Assert.False(CampWarCityBuffRule.IsActive(1, 10, 0, owner));
            Assert.False(CampWarCityBuffRule.IsActive(3, 10, 4, owner));
            // IsSurrounded hands the dictionary back to the lookup, so this lambda captures
            // nothing; for city 10 and faction 4 it is true, like IsActive.
            Assert.True(CampWarCityBuffRule.IsSurrounded(10, 4, owners, (d, id) => d.TryGetValue(id, out int f) ? f : null));
        }

        [Fact]
        public void CampWarPostsPermissions()
        {
            // Leader and Deputy hold all three permissions.
            foreach (int post in new[] { CampWarPost.Leader, CampWarPost.Deputy })
            {
                Assert.True(CampWarPost.HasCommandPermission(post));
                Assert.True(CampWarPost.CanEditAnnouncement(post));
                Assert.True(CampWarPost.CanPublishFactionOrder(post));
            }
            // None and an unknown post value such as 45 hold none of them.
            foreach (int post in new[] { CampWarPost.None, 45 })
            {
                Assert.False(CampWarPost.HasCommandPermission(post));
                Assert.False(CampWarPost.CanEditAnnouncement(post));
                Assert.False(CampWarPost.CanPublishFactionOrder(post));
            }
        }

        [Fact]
        public void AnniversaryGameTimeline()
        {
            try
            {
                ThemesConfig config = ThemesConfigCategory.Instance.Get(601); // 14 days: two 7-day cycles
                long start = DateMgr.Game.GetTime("2026-03-02 00:00:00");
                Func<ChainTimer> timer = () => Started(AnniversaryGameTimerConfig.CreateTimer(config, start));
                // An hour before the start, no stage has begun and the state is 0.
                Assert.Equal(0, StateAt("2026-03-01 23:00:00", timer));
                // Ten minutes into the first day the timer is in stage 1's assign, and by thirty
                // minutes it is in battle.
                Assert.Equal(AnniversaryGameTimerState.GetAssignState(1), StateAt("2026-03-02 00:10:00", timer));
                Assert.Equal(ThemeBossTimerState.GetBattleState(1), StateAt("2026-03-02 00:30:00", timer));
                Assert.Equal(ThemeBossTimerState.GetSettlingState(1), StateAt("2026-03-04 23:50:00", timer));
                // Stage 1's balance and stage 2's assign share a second; the assign wins.
                Assert.Equal(AnniversaryGameTimerState.GetAssignState(2), StateAt("2026-03-05 00:00:00", timer));
                // Each stage lasts three days, and the seventh day of a cycle is a rest day that
                // stays in the previous stage's balance. So stage 3 begins exactly seven days
                // after the start.
                Assert.Equal(ThemeBossTimerState.GetBalanceState(2), StateAt("2026-03-08 12:00:00", timer)); // rest day
                Assert.Equal(ThemeBossTimerState.GetBattleState(3), StateAt("2026-03-09 01:00:00", timer));
                // Eighteen days in, past the theme's 14 days, the timer stays in stage 4's
                // balance.
                Assert.Equal(ThemeBossTimerState.GetBalanceState(4), StateAt("2026-03-20 00:00:00", timer));
                // Ten days in is ten minutes into stage 4, the same offset as stage 1's assign;
                // IsAssignState recognises the assign state of any stage.
                Assert.True(AnniversaryGameTimerState.IsAssignState(StateAt("2026-03-12 00:10:00", timer)));
            }
            finally
            {
                // Runs even when an assert fails, so a shifted clock never leaks into later tests.
                DateMgr.Game.Offset = 0;
            }
        }

        [Fact]
        public void CampWarTimeline()
        {
            try
            {
                long start = DateMgr.Game.GetTime("2026-03-02 00:00:00");
                // 14 × 86400 = 1,209,600 seconds, which is two weeks.
                long end = start + 14 * 86400;
                Func<ChainTimer> timer = () => Started(AreaCampWarConfig.CreateTimer(start, end));
                // The opening phases advance a day at a time: register, then candidacy, vote and
                // running.
                Assert.Equal(CampWarState.Register, StateAt("2026-03-03 12:00:00", timer));
                Assert.Equal(CampWarState.Candidacy, StateAt("2026-03-04 00:00:00", timer));
                Assert.Equal(CampWarState.Vote, StateAt("2026-03-05 06:00:00", timer));
                Assert.Equal(CampWarState.Running, StateAt("2026-03-06 00:00:00", timer));
                // Settlement starts 3 days 5 hours before the end, at 03-12 19:00.
                Assert.Equal(CampWarState.AuctionFactionPrepare, StateAt("2026-03-12 19:00:00", timer));
                // The later settlement phases are probed half an hour, about an hour and ten hours
                // after settlement begins.
                Assert.Equal(CampWarState.AuctionWorldPrepare, StateAt("2026-03-12 19:30:00", timer));
                Assert.Equal(CampWarState.Publicity, StateAt("2026-03-12 20:05:00", timer));
                Assert.Equal(CampWarState.Compensation, StateAt("2026-03-13 05:00:00", timer));
                // Past the end, the timer stays in Finish.
                Assert.Equal(CampWarState.Finish, StateAt("2026-03-20 00:00:00", timer));
                // A window only four days longer than SettlementOffsetFromEnd throws
                // ArgumentOutOfRangeException, so CreateTimer checks the span before it builds the
                // chain.
                Assert.Throws<ArgumentOutOfRangeException>(() => AreaCampWarConfig.CreateTimer(start, start + 4 * 86400 + AreaCampWarConfig.SettlementOffsetFromEnd));
            }
            finally
            {
                DateMgr.Game.Offset = 0;
            }
        }

        [Fact]
        public void GodFallTimeline()
        {
            try
            {
                Func<ChainTimer> timer = () => AreaGodFallConfig.StartServer(null);
                Assert.Equal(AreaGodFallState.Begin, StateAt("2026-03-01 12:00:00", timer));
                // A fight state is a DayXRoundY constant OR'd with a small number: five minutes
                // into the first round that number is 2, and late on day 6 it is 24.
                Assert.Equal(AreaGodFallState.Day1Round1 | 2, StateAt("2026-03-02 10:05:15", timer));
                Assert.Equal(AreaGodFallState.Day6Round2 | 24, StateAt("2026-03-07 17:00:00", timer));
                Assert.Equal(AreaGodFallState.Day2Round1, StateAt("2026-03-17 10:00:00", timer)); // the 15th's season
                Assert.Equal(AreaGodFallState.Null, StateAt("2026-03-10 12:00:00", timer)); // before the 15th's season

                // A running timer reaches Finish at the end of the seventh day.
                TestEnv.SetGameNow("2026-03-07 22:00:00");
                using ChainTimer running = timer();
                Assert.Equal(AreaGodFallState.Balance, running.State);
                TestEnv.SetGameNow("2026-03-08 00:00:01");
                // UpdateAll advances live timers to the current game time; one second past
                // midnight moves this one from Balance to Finish.
                ChainTimer.UpdateAll();
                Assert.Equal(AreaGodFallState.Finish, running.State);
            }
            finally
            {
                DateMgr.Game.Offset = 0;
            }
        }

        [Fact]
        public void TrainTimelineLoopsWeekly()
        {
            try
            {
                Func<ChainTimer> timer = () => AreaTrainConfig.StartServer(null);
                Assert.Equal(AreaTrainState.Begin, StateAt("2025-03-17 13:00:00", timer));
                Assert.Equal(AreaTrainState.Day1, StateAt("2025-03-18 00:00:00", timer));
                Assert.Equal(AreaTrainState.Day5, StateAt("2025-03-22 08:00:00", timer));
                Assert.Equal(AreaTrainState.Balance, StateAt("2025-03-23 23:00:03", timer));
                // The first run ends in Finish before the next week's loop begins.
                Assert.Equal(AreaTrainState.Finish, StateAt("2025-03-24 11:00:00", timer));

                TestEnv.SetGameNow("2025-03-25 10:00:00");
                using ChainTimer second = timer();
                // Probed after that Finish, the timer is in its next run: Loops is 1 and StartTime
                // is the new loop's start at noon.
                Assert.Equal(AreaTrainState.Day1, second.State);
                Assert.Equal(1, second.Loops);
                Assert.Equal(DateMgr.Game.GetTime("2025-03-24 12:00:00"), second.StartTime);
            }
            finally
            {
                DateMgr.Game.Offset = 0;
            }
        }

        [Fact]
        public void GodFallStateAndServiceRules()
        {
            // GetJoinState gives the round after the current one, ignoring the OR'd number: Begin
            // leads to Day1Round1, and Day6Round2 leads to Balance.
            Assert.Equal(AreaGodFallState.Day1Round1, AreaGodFallState.GetJoinState(AreaGodFallState.Begin));
            Assert.Equal(AreaGodFallState.Day2Round2, AreaGodFallState.GetJoinState(AreaGodFallState.Day2Round1 | 5));
            Assert.Equal(AreaGodFallState.Day3Round1, AreaGodFallState.GetJoinState(AreaGodFallState.Day2Round2 | 3));
            Assert.Equal(AreaGodFallState.Balance, AreaGodFallState.GetJoinState(AreaGodFallState.Day6Round2));
            // CanMatch compares only the round part, so any number on Day2Round2 matches, but a
            // Day2Round1 state does not.
            Assert.True(AreaGodFallState.CanMatch(AreaGodFallState.Day2Round2 | 1, AreaGodFallState.Day2Round2));
            Assert.False(AreaGodFallState.CanMatch(AreaGodFallState.Day2Round1 | 30, AreaGodFallState.Day2Round2));
            // GetStateRoundState strips the OR'd number and keeps the day-round constant.
            Assert.Equal(AreaGodFallState.Day3Round2, AreaGodFallState.GetStateRoundState(AreaGodFallState.Day3Round2 | 17));
            // Begin is not a fighting state, and Balance lies outside the season.
            Assert.False(AreaGodFallState.IsFighting(AreaGodFallState.Begin));
            Assert.False(AreaGodFallState.InSeason(AreaGodFallState.Balance));

            try
            {
                TestEnv.SetGameNow("2026-03-05 12:00:00"); // season of 03-01
                // One world opened many months before the season; the other opened only weeks
                // before it.
                var old = new World { Zone = { LastOpenTime = DateMgr.Game.GetTime("2025-06-01 00:00:00") } };
                var young = new World { Zone = { LastOpenTime = DateMgr.Game.GetTime("2026-02-20 00:00:00") } };
                Assert.Equal(52, AreaGodFallConfig.GetService(15, 11, old));
                Assert.Equal(51, AreaGodFallConfig.GetService(15, 11, young)); // first season: the row before
                Assert.Equal(52, AreaGodFallConfig.GetService(15, 12, young));
                Assert.Equal(51, AreaGodFallConfig.GetService(5, 1, young)); // no row before
                // A first argument with no rows gives service 0.
                Assert.Equal(0, AreaGodFallConfig.GetService(99, 1, old));
                Assert.Equal(2033, AreaGodFallConfig.GetRankIdByService(52));
                // A service with no rank row falls back to 2032 rather than 0.
                Assert.Equal(2032, AreaGodFallConfig.GetRankIdByService(99));
            }
            finally
            {
                DateMgr.Game.Offset = 0;
            }
        }

        [Fact]
        public void TrainStateServiceAndProductRules()
        {
            Assert.True(AreaTrainState.IsDouble(AreaTrainState.Day6));
            Assert.False(AreaTrainState.IsDouble(AreaTrainState.Day4));

            // With no world, or a world with no train levels, the service follows the defaults: 10
            // gives 11, 11 gives 12, and anything high stops at 20.
            Assert.Equal(11, AreaTrainConfig.GetService(10, null));
            Assert.Equal(12, AreaTrainConfig.GetService(11, new World()));
            Assert.Equal(20, AreaTrainConfig.GetService(99, null));
            // The world's AreaTrainLevel values replace those defaults: 7 gives 12, and 99 gives
            // 13 instead of 20.
            var world = new World { Game = new WorldGame { AreaTrainLevel = new[] { 5, 10 } } };
            Assert.Equal(12, AreaTrainConfig.GetService(7, world));
            Assert.Equal(13, AreaTrainConfig.GetService(99, world));
            Assert.Equal(2011, AreaTrainConfig.GetRankIdByService(20));
            // 2001 is a train rank but not a child rank.
            Assert.True(AreaTrainConfig.IsTrainRank(2001));
            Assert.False(AreaTrainConfig.IsChildRank(2001));

            Fix64 half = Fix64.New(0.5f);
            // Seat 1 of service 11 (Score 2, Fruit 20): 10 minutes, +50%, doubled.
            Assert.Equal((600, 60), AreaTrainConfig.CalcProduct(AreaTrainConfig.BuildSeat(2, 1), 10, half, true, 11));
            // 15 × 10 × 1.5 = 225, so the doubling flag does not change the seatless case, and it
            // yields no score.
            Assert.Equal((225, 0), AreaTrainConfig.CalcProduct(0, 10, half, true, 11)); // no seat: 15 a minute
            Assert.Equal((0, 0), AreaTrainConfig.CalcProduct(AreaTrainConfig.BuildSeat(1, 7), 10, half, false, 11)); // no row
            // Zero minutes produce nothing whatever the bonus.
            Assert.Equal((0, 0), AreaTrainConfig.CalcProduct(0, 0, half, false, 11));
        }
    }
}

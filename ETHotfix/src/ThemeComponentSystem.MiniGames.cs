/*
 * Runs server-side commands and checks for several timed theme mini-games: jump-map,
 * MergeBigWatermelon, new-spring sign-in, anniversary boss, assign displays and carnival cards.
 * Most handlers look up the role's theme by the request's "id" and call a Check method, which
 * returns null to allow the action and an error code otherwise. Only after that do they change
 * theme counters, pay bonuses and build a DData reply. A MergeBigWatermelon run is tracked by a
 * seed and per-run prop counters on the theme. START writes them, PROP_USE and PROP_BUY adjust
 * them, and BALANCE, a later START or AUTO clears them. Scores go into per-level daily and total
 * sums, and the rank is updated only when a level's best score rises.
 */
using ETModel;
using System;
using System.Collections.Generic;

namespace ETHotfix
{
    public static partial class ThemeComponentSystem
    {
        /// <summary>
        /// Auto-plays the jump-map game at the highest level the theme's Step unlocks and credits a
        /// random score. Step below 2 gives level 1, 2 or 3 gives level 2, and 4 or more gives
        /// level 3. Both ifs run in order, so Step 5 is first raised to level 2 and then to level
        /// 3.
        /// </summary>
        public static async ETTask<DData> CMD_JUMPMAPGAME_AUTO(this ThemeComponent self, Role role, DData args)
        {
            ThemeJumpMapGame theme = role.GetTheme<ThemeJumpMapGame>(args.QueryInt("id"));
            // If theme is null, theme?.Step is null and both lifted comparisons are false, so the
            // level passed to the check stays 1.
            var level = 1;
            if (theme?.Step >= 2)
                level = 2;
            if (theme?.Step >= 4)
                level = 3;
            string err = self.CheckJumpMapGameStart(role, theme, level);
            if (err != null)
                return ResponseUtil.CommonError(err);
            // Both play counters rise only after the start check has passed, so a refused request
            // costs no attempt.
            theme.JoinTimes++;
            theme.JoinTimesAll++;
            // Each level owns a pair of config entries [min, max]: level 1 reads entries 0 and 1,
            // and level 3 reads entries 4 and 5.
            int index = (level - 1) * 2;
            // Random.Next excludes its upper bound, so the +1 makes max reachable; a pair of 10
            // and 20 yields 10 through 20 inclusive.
            int score = RandomX.I.Next(CommonConfig.JumpMapGameAutoScore[index], CommonConfig.JumpMapGameAutoScore[index + 1] + 1);
            int bestScore = 0;
            switch (level)
            {
                case 1:
                    theme.DailyScore1 += score;
                    theme.TotalScore1 += score;
                    // The rank is reinserted only when this level's best improves, and it is
                    // ranked by the sum of all three bests; for example, bests of 30, 50 and 20
                    // insert 100.
                    if (score > theme.MaxScore1)
                    {
                        theme.MaxScore1 = score;
                        TryInsertRank(self, role, theme, theme.MaxScore1 + theme.MaxScore2 + theme.MaxScore3);
                    }
                    // The reply pairs this run's score with the level's best after the update,
                    // which may be the new score itself.
                    bestScore = theme.MaxScore1;
                    break;
                case 2:
                    theme.DailyScore2 += score;
                    theme.TotalScore2 += score;
                    if (score > theme.MaxScore2)
                    {
                        theme.MaxScore2 = score;
                        TryInsertRank(self, role, theme, theme.MaxScore1 + theme.MaxScore2 + theme.MaxScore3);
                    }
                    bestScore = theme.MaxScore2;
                    break;
                case 3:
                    theme.DailyScore3 += score;
                    theme.TotalScore3 += score;
                    if (score > theme.MaxScore3)
                    {
                        theme.MaxScore3 = score;
                        TryInsertRank(self, role, theme, theme.MaxScore1 + theme.MaxScore2 + theme.MaxScore3);
                    }
                    bestScore = theme.MaxScore3;
                    break;
            }
            return new DData("s", score, "s1", bestScore);
        }

        /// <summary>
        /// Zeroes every per-run field, and zero in all of them is exactly what
        /// HasMergeBigWatermelonRunState reads as "no run". A null theme is ignored.
        /// </summary>
        private static void ClearMergeBigWatermelonRunState(ThemeMergeBigWatermelon theme)
        {
            if (theme == null) return;
            theme.Seed = 0;
            theme.RunLevel = 0;
            theme.RunShakePropTimes = 0;
            theme.RunBuoyancyPropTimes = 0;
            theme.RunShakePropBuyTimes = 0;
            theme.RunBuoyancyPropBuyTimes = 0;
        }

        /// <summary>
        /// A run counts as open when any per-run field is positive, not just the seed, so leftover
        /// prop counts alone still trigger an abandon.
        /// </summary>
        private static bool HasMergeBigWatermelonRunState(ThemeMergeBigWatermelon theme)
        {
            return theme != null && (theme.Seed > 0 || theme.RunLevel > 0 || theme.RunShakePropTimes > 0
                || theme.RunBuoyancyPropTimes > 0 || theme.RunShakePropBuyTimes > 0 || theme.RunBuoyancyPropBuyTimes > 0);
        }

        /// <summary>
        /// Discards an unfinished run without crediting any score and logs the reason. The fields
        /// are copied first because clearing them would otherwise lose the values the log line
        /// reports.
        /// </summary>
        private static void AbandonMergeBigWatermelonRunState(Role role, ThemeMergeBigWatermelon theme, string reason)
        {
            if (!HasMergeBigWatermelonRunState(theme)) return;
            long seed = theme.Seed;
            int runLevel = theme.RunLevel;
            int shakePropTimes = theme.RunShakePropTimes;
            int buoyancyPropTimes = theme.RunBuoyancyPropTimes;
            int shakePropBuyTimes = theme.RunShakePropBuyTimes;
            int buoyancyPropBuyTimes = theme.RunBuoyancyPropBuyTimes;
            ClearMergeBigWatermelonRunState(theme);
            role?.LogError($"{role?.ActorId}:MergeBigWatermelon abandoned unfinished run reason:{reason} seed:{seed} level:{runLevel} shake:{shakePropTimes}/{shakePropBuyTimes} buoyancy:{buoyancyPropTimes}/{buoyancyPropBuyTimes} score:0");
        }

        /// <summary>
        /// Requires a [min, max] pair for the level with 0 &lt;= min &lt;= max, so the Random.Next
        /// call in AUTO gets a valid range. For example, level 2 needs an array of at least 4
        /// entries.
        /// </summary>
        private static bool IsMergeBigWatermelonAutoScoreConfigValid(int level)
        {
            int index = (level - 1) * 2;
            return CommonConfig.MergeBigWatermelonAutoScore != null
                   && CommonConfig.MergeBigWatermelonAutoScore.Length > index + 1
                   && CommonConfig.MergeBigWatermelonAutoScore[index] >= 0
                   && CommonConfig.MergeBigWatermelonAutoScore[index] <= CommonConfig.MergeBigWatermelonAutoScore[index + 1];
        }

        /// <summary>
        /// Returns the stored best for levels 1 to 3; any other level, or a null theme, gives 0.
        /// </summary>
        private static int GetMergeBigWatermelonBestScore(ThemeMergeBigWatermelon theme, int level)
        {
            if (theme == null) return 0;
            switch (level)
            {
                case 1: return theme.MaxScore1;
                case 2: return theme.MaxScore2;
                case 3: return theme.MaxScore3;
            }
            return 0;
        }

        /// <summary>
        /// Builds the reply for a rejected balance: score 0 and accepted false, while still
        /// reporting the level's existing best.
        /// </summary>
        private static DData BuildMergeBigWatermelonBalanceResponse(ThemeMergeBigWatermelon theme, int level)
        {
            return new DData("s", 0, "s1", GetMergeBigWatermelonBestScore(theme, level), "accepted", false);
        }

        /// <summary>
        /// Reports the current run's prop counters along with the buy limit and cost; a null theme
        /// yields zeros for the counters.
        /// </summary>
        private static DData BuildMergeBigWatermelonPropResponse(ThemeMergeBigWatermelon theme)
        {
            return new DData(
                "shakePropTimes", theme?.RunShakePropTimes ?? 0,
                "buoyancyPropTimes", theme?.RunBuoyancyPropTimes ?? 0,
                "shakePropBuyTimes", theme?.RunShakePropBuyTimes ?? 0,
                "buoyancyPropBuyTimes", theme?.RunBuoyancyPropBuyTimes ?? 0,
                "propBuyLimit", GetMergeBigWatermelonPropBuyLimit(),
                "propCost", GetMergeBigWatermelonPropCost());
        }

        /// <summary>
        /// Starts a MergeBigWatermelon run at the requested level. It issues the seed that later
        /// balance and prop requests must echo back.
        /// </summary>
        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_START(this ThemeComponent self, Role role, DData args)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            var level = args.QueryInt("level");
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError(CodeDef.Activity_Over);
            // Any earlier run is abandoned before the start check, so even a refused start
            // discards it.
            AbandonMergeBigWatermelonRunState(role, theme, "start");
            string err = self.CheckMergeBigWatermelonStart(role, theme, level);
            if (err != null)
                return ResponseUtil.CommonError(err);
            theme.JoinTimes++;
            theme.JoinTimesAll++;
            // The new seed identifies this run; BALANCE, PROP_USE and PROP_BUY all receive a seed
            // from the request.
            theme.Seed = IdGenerater.GenerateId();
            theme.RunLevel = level;
            // Each run begins with one shake and one buoyancy prop and no purchases.
            theme.RunShakePropTimes = 1;
            theme.RunBuoyancyPropTimes = 1;
            theme.RunShakePropBuyTimes = 0;
            theme.RunBuoyancyPropBuyTimes = 0;
            role.AddThemeProg((int)EThemeType.MergeBigWatermelon, 1);
            return new DData("seed", theme.Seed, "level", theme.RunLevel,
                "shakePropTimes", theme.RunShakePropTimes,
                "buoyancyPropTimes", theme.RunBuoyancyPropTimes,
                "shakePropBuyTimes", theme.RunShakePropBuyTimes,
                "buoyancyPropBuyTimes", theme.RunBuoyancyPropBuyTimes,
                "propBuyLimit", GetMergeBigWatermelonPropBuyLimit(),
                "propCost", GetMergeBigWatermelonPropCost());
        }

        /// <summary>
        /// Settles a run, crediting the client's score only if the seed and level match the open
        /// run and the score passes the timing plausibility check.
        /// </summary>
        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_BALANCE(this ThemeComponent self, Role role, DData args)
        {
            var level = args.QueryInt("lv");
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError(CodeDef.Activity_Over);
            long seed = args.QueryLong("seed");
            int runLevel = theme.RunLevel;
            // Any missing value or mismatch sends the request down the stale path; a valid balance
            // needs a positive seed equal to theme.Seed and a level equal to RunLevel.
            if (seed <= 0 || theme.Seed <= 0 || runLevel <= 0 || seed != theme.Seed || level != runLevel)
            {
                role.LogError($"{role.ActorId}:MergeBigWatermelon stale balance ignored lv:{level} run:{runLevel} seed:{seed}/{theme.Seed}");
                // The run is abandoned only when the request's seed is the current one, meaning
                // the level was what mismatched. A request with an older seed leaves the current
                // run untouched.
                if (seed > 0 && seed == theme.Seed)
                    AbandonMergeBigWatermelonRunState(role, theme, "invalid-balance");
                return BuildMergeBigWatermelonBalanceResponse(theme, level);
            }
            // The run is cleared before the plausibility and scoring steps, so a failed check
            // still uses it up. A repeat with the same seed then fails the seed test, because
            // theme.Seed is now 0.
            ClearMergeBigWatermelonRunState(theme);
            var score = args.QueryInt("score");
            int realStartTime = args.QueryInt("realStartTime");
            float realTime = args.QueryFloat("realTime");
            string plausibilityFailReason;
            if (!TryCheckMergeBigWatermelonBalancePlausibility(level, score, realStartTime, realTime, out plausibilityFailReason))
            {
                role.LogError($"{role.ActorId}:MergeBigWatermelon balance estimate failed score:{score} real:{realTime}/{realStartTime} reason:{plausibilityFailReason}");
                return BuildMergeBigWatermelonBalanceResponse(theme, level);
            }
            // AddMergeBigWatermelonScore returns -1 for a negative score or a level outside 1 to
            // 3. The plausibility check has already refused those, so this branch only guards
            // against them reaching the score fields.
            int bestScore = AddMergeBigWatermelonScore(self, role, theme, level, score);
            if (bestScore < 0)
            {
                role.LogError($"{role.ActorId}:MergeBigWatermelon balance invalid level:{level} score:{score}");
                return BuildMergeBigWatermelonBalanceResponse(theme, level);
            }
            return new DData("s", score, "s1", bestScore, "accepted", true);
        }

        /// <summary>
        /// Buys extra plays at 50 diamonds each; for example, num 3 costs 150, and BuyTimes grows
        /// by 3.
        /// </summary>
        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_BUY(this ThemeComponent self, Role role, DData args)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            var num = args.QueryInt("num");
            string err = self.CheckMergeBigWatermelonBuy(role, theme, num);
            if (err != null)
                return ResponseUtil.CommonError(err);
            var config = theme.GetConfig();
            role.UseDiamond(num * 50, config.Name);
            theme.BuyTimes += num;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Spends one prop of the given type in the current run. The check runs first, and then the
        /// stored count is read and written back one lower.
        /// </summary>
        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_PROP_USE(this ThemeComponent self, Role role, DData args)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            var type = args.QueryInt("type");
            long seed = args.QueryLong("seed");
            string err = self.CheckMergeBigWatermelonPropUse(role, theme, type, seed);
            if (err != null)
                return ResponseUtil.CommonError(err);
            int times = GetMergeBigWatermelonPropTimes(theme, type);
            SetMergeBigWatermelonPropTimes(theme, type, times - 1);
            return BuildMergeBigWatermelonPropResponse(theme);
        }

        /// <summary>
        /// Charges the fixed prop cost, then raises both the purchase count and the usable count
        /// for that type by one. The bought prop is usable at once, and the purchase shows in the
        /// reply next to propBuyLimit.
        /// </summary>
        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_PROP_BUY(this ThemeComponent self, Role role, DData args)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            var type = args.QueryInt("type");
            long seed = args.QueryLong("seed");
            string err = self.CheckMergeBigWatermelonPropBuy(role, theme, type, seed);
            if (err != null)
                return ResponseUtil.CommonError(err);
            role.UseDiamond(GetMergeBigWatermelonPropCost(), theme.GetConfig().Name);
            int buyTimes = GetMergeBigWatermelonPropBuyTimes(theme, type);
            int propTimes = GetMergeBigWatermelonPropTimes(theme, type);
            SetMergeBigWatermelonPropBuyTimes(theme, type, buyTimes + 1);
            SetMergeBigWatermelonPropTimes(theme, type, propTimes + 1);
            return BuildMergeBigWatermelonPropResponse(theme);
        }

        /// <summary>
        /// Claims, in one request, every star reward of the given level that CheckCanBonus allows,
        /// and marks each one as paid. The request still succeeds if none can be claimed.
        /// </summary>
        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_STAR_REWARD(this ThemeComponent self, Role role, DData args)
        {
            var level = args.QueryInt("lv");
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError(CodeDef.Activity_Over);
            List<MergeBigWatermelonLevelConfig> cfgList = MergeBigWatermelonLevelConfigCategory.Instance.GetConfigs(level);
            if (cfgList == null)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            for (int i = 0, count = cfgList.Count; i < count; ++i)
            {
                MergeBigWatermelonLevelConfig cfg = cfgList[i];
                bool canClaim = theme.CheckCanBonus(cfg.Id);
                if (canClaim)
                {
                    role.GiveBonus(cfg.GetBonusInfos(), $"周年庆英雄叠叠乐");

                    //领取标记
                    theme.SetBonused(cfg.Id, true);
                }
            }
            return ResponseUtil.Success;
        }

        public static async ETTask<DData> CMD_MERGEBIGWATERMELON_AUTO(this ThemeComponent self, Role role, DData args)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError(CodeDef.Activity_Over);
            // Any open run is abandoned before any other check, so it is discarded even when the
            // auto play is then refused.
            AbandonMergeBigWatermelonRunState(role, theme, "auto");
            // Auto play needs at least three earlier plays in total.
            if (theme.JoinTimesAll < 3)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            // The level is derived from Step the same way as in jump-map auto: below 2 gives 1, 2
            // or 3 gives 2, and 4 or more gives 3.
            var level = 1;
            if (theme.Step >= 2)
                level = 2;
            if (theme.Step >= 4)
                level = 3;
            string err = self.CheckMergeBigWatermelonStart(role, theme, level);
            if (err != null)
                return ResponseUtil.CommonError(err);
            if (!IsMergeBigWatermelonAutoScoreConfigValid(level))
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            theme.JoinTimes++;
            theme.JoinTimesAll++;
            int index = (level - 1) * 2;
            // The +1 makes the configured max reachable, so a pair of 5 and 15 yields 5 through 15
            // inclusive.
            int score = RandomX.I.Next(CommonConfig.MergeBigWatermelonAutoScore[index], CommonConfig.MergeBigWatermelonAutoScore[index + 1] + 1);
            int bestScore = AddMergeBigWatermelonScore(self, role, theme, level, score);
            role.AddThemeProg((int)EThemeType.MergeBigWatermelon, 1);
            return new DData("s", score, "s1", bestScore);
        }

        /// <summary>
        /// Adds the score to the level's daily and total sums, updates its best and rank on
        /// improvement, and returns the level's best score. It returns -1 without changing anything
        /// when the score is negative or the level is not 1 to 3.
        /// </summary>
        private static int AddMergeBigWatermelonScore(ThemeComponent self, Role role, ThemeMergeBigWatermelon theme, int level, int score)
        {
            if (score < 0) return -1;
            switch (level)
            {
                case 1:
                    theme.DailyScore1 += score;
                    theme.TotalScore1 += score;
                    if (score > theme.MaxScore1)
                    {
                        theme.MaxScore1 = score;
                        TryInsertRank(self, role, theme, theme.MaxScore1 + theme.MaxScore2 + theme.MaxScore3);
                    }
                    return theme.MaxScore1;
                case 2:
                    theme.DailyScore2 += score;
                    theme.TotalScore2 += score;
                    if (score > theme.MaxScore2)
                    {
                        theme.MaxScore2 = score;
                        TryInsertRank(self, role, theme, theme.MaxScore1 + theme.MaxScore2 + theme.MaxScore3);
                    }
                    return theme.MaxScore2;
                case 3:
                    theme.DailyScore3 += score;
                    theme.TotalScore3 += score;
                    if (score > theme.MaxScore3)
                    {
                        theme.MaxScore3 = score;
                        TryInsertRank(self, role, theme, theme.MaxScore1 + theme.MaxScore2 + theme.MaxScore3);
                    }
                    return theme.MaxScore3;
            }
            return -1;
        }

        /// <summary>
        /// Decides whether a reported score could be reached in the reported time. The client's
        /// play time and the server's measured time must agree within the drift tolerance. The
        /// score must not exceed a rate cap built from that time and the level's highest element
        /// score.
        /// </summary>
        private static bool TryCheckMergeBigWatermelonBalancePlausibility(int level, int score, int realStartTime,
            float realTime, out string failReason)
        {
            failReason = null;
            // && binds tighter than ||, so this rejects a level other than 1, 2 or 3, or any
            // negative score.
            if (level != 1 && level != 2 && level != 3 || score < 0)
            {
                failReason = $"bad-header level:{level} score:{score}";
                return false;
            }
            // A zero score changes no best and is accepted without checking the time fields.
            if (score == 0)
                return true;

            if (realStartTime <= 0 || realTime < 0f || float.IsNaN(realTime) || float.IsInfinity(realTime))
            {
                failReason = $"bad-real-time start:{realStartTime} real:{realTime}";
                return false;
            }
            int now = DateMgr.Game.Now;
            // A start time later than now plus the tolerance is refused; a smaller lead is allowed
            // and clamps serverElapsed to 0.
            if (realStartTime > now + MergeBigWatermelonTimeDriftToleranceSeconds)
            {
                failReason = $"real-time-future start:{realStartTime} now:{now}";
                return false;
            }
            // Example: realStartTime 1000, now 1060 and realTime 58 give serverElapsed 60,
            // acceptedTime 60 and a drift of 2. The request passes only if the tolerance is at
            // least 2.
            int serverElapsed = Math.Max(0, now - realStartTime);
            float acceptedTime = Math.Max(realTime, serverElapsed);
            float driftSeconds = Math.Abs(realTime - serverElapsed);
            if (driftSeconds > MergeBigWatermelonTimeDriftToleranceSeconds)
            {
                failReason = $"real-time-drift real:{realTime} server:{serverElapsed} drift:{driftSeconds}";
                return false;
            }

            // The floor of 1 second keeps the cap above zero for very short runs. The floor of 1
            // on the element score does the same when no element config gives a score.
            float timeDenominator = Math.Max(acceptedTime, 1f);
            int maxElementScore = Math.Max(1, GetMergeBigWatermelonMaxMergeScore(level));
            // The cap grows linearly with time: acceptedTime 60 with grace G, rate R and top
            // element score M allows at most (60 + G) * R * M.
            float maxReasonableRate = (timeDenominator + MergeBigWatermelonScoreRateGraceSeconds)
                                      * MergeBigWatermelonScoreEstimateDropRatePerSecond
                                      * maxElementScore;
            if (score > maxReasonableRate)
            {
                failReason = $"score-rate score:{score} max:{maxReasonableRate} real:{realTime} server:{serverElapsed}";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the largest score any element config gives for the level, skipping null entries,
        /// and 0 when there are none.
        /// </summary>
        private static int GetMergeBigWatermelonMaxMergeScore(int level)
        {
            int maxScore = 0;
            foreach (MergeBigWatermelonElementConfig config in MergeBigWatermelonElementConfigCategory.Instance.Values)
            {
                if (config == null) continue;
                maxScore = Math.Max(maxScore, config.GetScore(level));
            }
            return maxScore;
        }

        /// <summary>
        /// Pays new-spring daily sign-in rewards. A retroactive request spends one make-up credit
        /// on a single past day; a normal request pays every day that is currently claimable.
        /// </summary>
        public static async ETTask<DData> CMD_NEWSPRINGSIGN_DAILY(this ThemeComponent self, Role role, DData args)
        {
            var day = args.QueryInt("d");
            int id = args.QueryInt("id");
            bool isRetroactive = args.QueryBoolean("isr");
            ThemeNewSpringSign theme = role.GetTheme<ThemeNewSpringSign>(id);
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError(CodeDef.Activity_Over);
            if (day < 0)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            // The day is zero-based, while config numbers start at 1, so day 0 maps to config 1.
            ThemeConfig cfg = theme.GetCategory().Get(day + 1);
            if (cfg == null)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            bool isBonused = theme.IsBonused(cfg.No);
            if (isBonused)
                return ResponseUtil.CommonError(CodeDef.Activity_Bonused);
            // canReward is evaluated for the requested day. The retroactive path requires it to be
            // false, and the normal path requires it to be true.
            bool canReward = theme.CheckDailyReward(day);
            if (isRetroactive)
            {
                if (theme.Retroactive <= 0)
                    return ResponseUtil.CommonError(CodeDef.Data_Error);
                if (canReward)
                    return ResponseUtil.CommonError(CodeDef.Data_Error);
                int todayTime = DateMgr.Game.GetDayStartTime();
                int startDayTime = DateMgr.Game.GetDayStartTime(theme.StartTime);
                // dayCount is the number of whole days between the start day and today. A theme
                // that started two days ago gives 2, so days 0 and 1 can be made up.
                int dayCount = (todayTime - startDayTime) / 86400;
                bool canRetroactive = day < dayCount;
                if (!canRetroactive)
                    return ResponseUtil.CommonError(CodeDef.Data_Error);
                // The credit is spent and the day marked before the bonus is given, so the same
                // day cannot be paid twice.
                theme.Retroactive = theme.Retroactive - 1;
                theme.SetBonused(cfg.No, true);
                role.GiveBonus(cfg.GetBonusInfos(), $"新春签到");
            }
            else
            {
                if (!canReward)
                    return ResponseUtil.CommonError(CodeDef.Data_Error);
                // The requested day only has to be claimable. The loop then pays every unclaimed
                // config whose day (No - 1) passes CheckDailyReward.
                ICollection<ThemeConfig> cfgList = theme.GetCategory().Values;
                foreach (ThemeConfig cfg1 in cfgList)
                {
                    var isGot = theme.IsBonused(cfg1.No);
                    if (!isGot)
                    {
                        var isCan = theme.CheckDailyReward(cfg1.No - 1);
                        if (isCan)
                        {
                            theme.SetBonused(cfg1.No, true);
                            role.GiveBonus(cfg1.GetBonusInfos(), $"新春签到");
                        }
                    }
                }
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Pays new-spring step rewards once the requested step is unclaimed and reachable, and
        /// then claims every reachable step config at the same time.
        /// </summary>
        public static async ETTask<DData> CMD_NEWSPRINGSIGN_STEP(this ThemeComponent self, Role role, DData args)
        {
            var step = args.QueryInt("d");
            int id = args.QueryInt("id");
            ThemeNewSpringSign theme = role.GetTheme<ThemeNewSpringSign>(id);
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError(CodeDef.Activity_Over);
            // The step flag is keyed by the requested step itself.
            bool isGot = ThemeNewSpringSign.StepValue.Check(theme, step);
            if (isGot)
                return ResponseUtil.CommonError(CodeDef.Activity_Bonused);
            var canReward = theme.CheckStepReward(step);
            if (!canReward)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            ThemesConfig themesConfig = ThemesConfigCategory.Instance.Get(theme.ID);
            if (themesConfig == null)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            // The config lookup uses step / 5; for example, step 10 reads config 2. It only confirms
            // that a config exists, because payment iterates all configs.
            ThemeConfig cfg = themesConfig.GetCategory2<ThemeConfigCategory>().Get(step / 5);
            if (cfg == null)
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            // Each config is keyed by its Cond; it is paid only if not yet flagged and
            // CheckStepReward allows it, and it is flagged before payment.
            ICollection<ThemeConfig> cfgList = themesConfig.GetCategory2<ThemeConfigCategory>().Values;
            if (cfgList != null && cfgList.Count > 0)
            {
                foreach (ThemeConfig thCfg in cfgList)
                {
                    bool isGot2 = ThemeNewSpringSign.StepValue.Check(theme, thCfg.Cond);
                    if (!isGot2)
                    {
                        var canReward2 = theme.CheckStepReward(thCfg.Cond);
                        if (canReward2)
                        {
                            ThemeNewSpringSign.StepValue.Set(theme, thCfg.Cond, true);
                            role.GiveBonus(thCfg.GetBonusInfos(), $"新春签到");
                        }
                    }
                }
            }
            return ResponseUtil.Success;
        }
        
        /// <summary>
        /// Returns null when an anniversary battle may start, otherwise an error code. The checks
        /// run in order: activity over, no camp, no attempts left, and no sweep before the first
        /// boss clear.
        /// </summary>
        public static string CheckAnniversaryGameStart(this ThemeComponent self, AnniversaryGame theme, bool isSweep)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (theme.Camp <= 0)
                return CodeDef.Theme_AnniversaryGame_NoCamp;
            int maxTimes = theme.GetMaxTimes();
            int useTimes = theme.BattleUse;
            // Remaining attempts are the maximum minus those used; for example, a maximum of 5
            // with 5 used leaves 0, and the start is refused.
            int leftTimes = maxTimes - useTimes;
            if (leftTimes <= 0 )
                return CodeDef.Daily_Boss_Challenged;
            if (isSweep)
            {
                if (theme.BossStep <= 0)
                    return CodeDef.Theme_AnniversaryGame_CantSweep;
            }
            return null;
        }

        /// <summary>
        /// Allows claiming target no only after boss damage exists, the target config exists, the
        /// camp score has reached it and it has not been claimed yet.
        /// </summary>
        public static string CheckAnniversaryGameTarget(this ThemeComponent self, AnniversaryGame theme, int no, long campScore)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (theme.BossDamage <= 0)
                return CodeDef.Theme_AnniversaaryBoss_Empty;
            var cfg = AnniversaryGameTargetConfigCategory.Instance.GetConfig(theme.ID, no);
            if (cfg == null)
                return CodeDef.Data_Error;
            if (campScore < cfg.Score)
                return CodeDef.Activity_NotFinish;
            if (theme.IsBonused(no))
                return CodeDef.Activity_Bonused;
            return null;
        }

        /// <summary>
        /// Returns null as soon as one target is both reached by campScore and unclaimed, so a
        /// claim-all request has at least one reward to pay.
        /// </summary>
        public static string CheckAnniversaryGameTargetAll(this ThemeComponent self, AnniversaryGame theme, long campScore)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (theme.BossDamage <= 0)
                return CodeDef.Theme_AnniversaaryBoss_Empty;
            List<AnniversaryGameTargetConfig> cfg = AnniversaryGameTargetConfigCategory.Instance.GetConfigs(theme.ID);
            if (cfg == null)
                return CodeDef.Data_Error;
            foreach (AnniversaryGameTargetConfig item in cfg)
            {
                if (campScore >= item.Score  && !theme.IsBonused(item.No))
                    return null;
            }
            // This code is also returned when the config list is empty.
            return CodeDef.Activity_Bonused;
        }

        /// <summary>
        /// Validates a set of shape ids for an assign theme. Each id must exist in the group config
        /// and be owned by the role. An empty list is allowed only when theme.Normal already has
        /// entries; otherwise the method returns string.Empty, a non-null result without an error
        /// code.
        /// </summary>
        public static string CheckThemeAssignSet(this ThemeComponent self, Role role, ThemeAssign theme, IList<int> items)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (items == null || items.Count == 0)
            {
                if (theme.Normal == null || theme.Normal.Length == 0)
                    return string.Empty;
                return null;
            }
            var cfgList = theme.GetGroupCategory();
            for (int i = 0, size = items.Count; i < size; ++i)
            {
                var id = items[i];
                var cfg = cfgList.GetConfig(id);
                if(cfg == null)
                    return CodeDef.Data_Error;
                // Id 100 must still exist in the config but is exempt from the ownership check.
                if (id == 100)
                    continue;
                if(!role.ShapeContainer.Contains(id))
                    return string.Empty;
            }
            return null;
        }
        
        /// <summary>
        /// Same rules as the shape check, but for thrones: ownership is checked against
        /// role.Thrones, and no id is exempt.
        /// </summary>
        public static string CheckThemeAssignThroneSet(this ThemeComponent self, Role role, ThemeAssign theme, IList<int> items)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (items == null || items.Count == 0)
            {
                if (theme.Thrones == null || theme.Thrones.Length == 0)
                    return string.Empty;
                return null;
            }
            var cfgList = theme.GetGroupCategory();
            for (int i = 0, size = items.Count; i < size; ++i)
            {
                var id = items[i];
                var cfg = cfgList.GetConfig(id);
                if(cfg == null)
                    return CodeDef.Data_Error;
                if(!role.Thrones.Contains(id))
                    return string.Empty;
            }
            return null;
        }

        /// <summary>
        /// Balance runs before ProgValue is read, so the check sees the value as updated by that
        /// call; a value of 0 or less means there is nothing to collect.
        /// </summary>
        public static string CheckThemeAssignGet(this ThemeComponent self, Role role, ThemeAssign theme)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            theme.Balance();
            if (theme.ProgValue <= 0)
                return CodeDef.Activity_NoProduct;
            return null;
        }

        public static string CheckMarketAssignGet(this ThemeComponent self, Role role, MarketDisplay theme)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            theme.Balance();
            if (theme.ProgValue <= 0)
                return CodeDef.Activity_NoProduct;
            return null;
        }

        public static string CheckYummyAssignGet(this ThemeComponent self, Role role, YummyDisplay theme)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            theme.Balance();
            if (theme.ProgValue <= 0)
                return CodeDef.Activity_NoProduct;
            return null;
        }

        /// <summary>
        /// A count of zero or less returns string.Empty; otherwise the result is whatever
        /// CheckCostX reports for num units of the theme's item.
        /// </summary>
        public static string CheckCarnivalDraw(this ThemeComponent self, Role role, Theme theme, int num)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (num <= 0)
                return string.Empty;
            var cfg = theme.GetConfig();
            return role.CheckCostX(cfg.GetItem(), num);
        }

        /// <summary>
        /// The requested level must equal the card game's next level. Level 3 is also bound by the
        /// join deadline and by the maximum number of plays.
        /// </summary>
        public static string CheckCarnivalCardStart(this ThemeComponent self, Role role, CarnivalCard theme, int level)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (theme.GetNextLevel() != level)
                return CodeDef.Activity_Locked;
            if (level == 3)
            {
                if (DateMgr.Game.Now >= theme.GetJoinLimitTime())
                    return CodeDef.Activity_OutTime;
                if (theme.JoinTimes >= theme.GetMaxTimes())
                    return CodeDef.Activity_NoTimes;
            }
            return null;
        }

        public static string CheckCarnivalCardAuto(this ThemeComponent self, Role role, CarnivalCard theme, int level)
        {
            string err = self.CheckCarnivalCardStart(role, theme, level);
            if (err != null)
                return err;
            if (!theme.IsAutoChallengeUnlocked())
                return CodeDef.Data_Error;
            // Auto play needs at least one [min, max] pair in CarnivalCardAutoScore.
            if (CommonConfig.CarnivalCardAutoScore.Length < 2)
                return CodeDef.Data_Error;
            return null;
        }

        /// <summary>
        /// Both card indices must lie in 0 to max inclusive, where max comes from
        /// CarnivalCardLevelNum at the theme's current level, and neither card may already be
        /// finished.
        /// </summary>
        public static string CheckCarnivalCardVerify(this ThemeComponent self, Role role, CarnivalCard theme, int lhs, int rhs)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            int max = CommonConfig.CarnivalCardLevelNum[theme.Level];
            if (lhs < 0 || lhs > max || rhs < 0 || rhs > max)
                return string.Empty;
            if (theme.IsCardFinish(lhs) || theme.IsCardFinish(rhs))
                return string.Empty;
            return null;
        }

        public static string CheckCarnivalCardBalance(this ThemeComponent self, Role role, CarnivalCard theme)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            // A card game can be balanced only once; an already balanced theme returns
            // string.Empty.
            if (theme.IsBalanced())
                return string.Empty;
            return null;
        }
        
        public static string CheckCarnivalCardBuy(this ThemeComponent self, Role role, CarnivalCard theme, int times)
        {
            if (theme == null || theme.IsExpired())
                return CodeDef.Activity_Over;
            if (DateMgr.Game.Now >= theme.GetJoinLimitTime())
                return CodeDef.Activity_OutTime;
            // At most 10 purchases in total: with BuyTimes 8, buying 3 makes 11 and is refused,
            // while buying 2 passes. Each purchase costs 50 diamonds.
            if(theme.BuyTimes + times > 10)
                return string.Empty;
            if (!role.CheckDiamond(times * 50))
                return CodeDef.NotEnough_Diamond;
            return null;
        }
    }
}

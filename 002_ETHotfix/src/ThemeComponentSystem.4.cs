using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The checks, handlers, ranks, draws and mini-game helpers that the theme commands share.
    /// Each Check gives null when the request may go on, else its error code.
    /// </summary>
    public static partial class ThemeComponentSystem
    {
        /// <summary>
        /// Diamonds a gacha draw costs when neither free nor paid with the theme's item, and the
        /// draws a day that diamonds pay for before the role's extra allowances.
        /// </summary>
        public const int DrawDiamond = 270;
        public const int DailyDiamondDraws = 20;

        /// <summary>
        /// The stacking game's score check: the drift allowed between the client's and the
        /// server's play time, and the best score a second at most (drops a second × the best
        /// merge score), with a grace time.
        /// </summary>
        public const int MergeBigWatermelonTimeDriftToleranceSeconds = 10;
        public const float MergeBigWatermelonScoreRateGraceSeconds = 10f;
        public const float MergeBigWatermelonScoreEstimateDropRatePerSecond = 1.5f;

        private static bool IsOpen(Theme theme)
        {
            return theme != null && theme.IsOpening();
        }

        public static ThemeHandler GetHandler(this ThemeComponent self, int themeId)
        {
            return new ThemeHandler(themeId);
        }

        /// <summary>
        /// The schedule of a ranked theme, or null when the theme has no rank.
        /// </summary>
        public static ThemeRankHandler GetRankHandler(this ThemeComponent self, int themeId)
        {
            ThemesConfig config = ThemesConfigCategory.Instance.Get(themeId);
            return config == null || config.RankType == 0 ? null : new ThemeRankHandler(config);
        }

        /// <summary>
        /// Sends the role's score to the theme's board (the period: rankDate, else the theme's
        /// start) without waiting.
        /// </summary>
        public static void TryInsertRank(this ThemeComponent self, Role role, Theme theme, int score, long rankDate = 0)
        {
            self.TryInsertRankAsync(role, theme, score, rankDate).Coroutine();
        }

        public static async ETTask TryInsertRankAsync(this ThemeComponent self, Role role, Theme theme, int score, long rankDate)
        {
            ThemesConfig config = theme.GetConfig();
            if (config == null || config.RankType == 0)
            {
                return;
            }
            await Api.Rank.InsertAsync(config.RankType, theme.ID, rankDate != 0 ? rankDate : theme.StartTime, role.Guid, score);
        }

        public static string CheckShop(this ThemeComponent self, Role role, int tid, int no, int num)
        {
            Theme theme = role.GetTheme(tid);
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            ThemeConfig config = theme.GetConfig(no);
            if (config?.Price == null || config.Price.Length < 2 || num < 1 || num > 99)
            {
                return CodeDef.Data_Error;
            }
            if (config.Limit > 0 && theme.ShopTimes.GetValueOrDefault(no) + num > config.Limit)
            {
                return CodeDef.Activity_Shopout;
            }
            return role.CheckCostX(config.Price[0], config.Price[1] * num);
        }

        public static string CheckBonusFree(this ThemeComponent self, Role role, int tid, int no)
        {
            Theme theme = role.GetTheme(tid);
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            ThemeConfig config = theme.GetConfig(no);
            if (config == null || config.Price?.Length > 0)
            {
                return CodeDef.Data_Error;
            }
            return theme.IsBonused(no) ? CodeDef.Activity_Bonused : null;
        }

        /// <summary>
        /// Score for diamonds: num units of the theme's ScoreUnit points at ScorePrice each.
        /// </summary>
        public static string CheckBuyScore(this ThemeComponent self, Role role, Theme theme, int num)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            ThemesConfig config = theme.GetConfig();
            if (config.ScorePrice <= 0 || num < 1 || num > 99)
            {
                return CodeDef.Data_Error;
            }
            return role.CheckDiamond(config.ScorePrice * num) ? null : CodeDef.NotEnough_Diamond;
        }

        /// <summary>
        /// Levels of a level pass: a level is ScoreUnit points, and no more than its last level
        /// (a row each) can be had.
        /// </summary>
        public static string CheckBuyLevelScore(this ThemeComponent self, Role role, Theme theme, int num)
        {
            string err = self.CheckBuyScore(role, theme, num);
            if (err != null)
            {
                return err;
            }
            ThemesConfig config = theme.GetConfig();
            return theme.ProgValue / config.ScoreUnit + num > theme.GetConfigs().Count ? CodeDef.Activity_NoTimes : null;
        }

        private static string CheckFavorIndex(Theme theme, int index)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            int[] heroes = ThemeHeroFavorConfigCategory.Instance.Get(theme.GetConfig().GroupId)?.HeroList;
            return heroes == null || index < 0 || index >= heroes.Length ? CodeDef.Data_Error : null;
        }

        public static string CheckSetFavorPass(this ThemeComponent self, ThemeFavorPass theme, int index)
        {
            return CheckFavorIndex(theme, index);
        }

        public static string CheckSetFavorHeroGrade(this ThemeComponent self, ThemeHeroGrade theme, int index)
        {
            return CheckFavorIndex(theme, index);
        }

        /// <summary>
        /// A gacha draw of 1 or 10: a single one is free once; else the theme's item pays, else
        /// diamonds, of which DailyDiamondDraws a day and then the role's extra allowances.
        /// </summary>
        private static string CheckDrawCost(Role role, Theme theme, bool freeDraw, int num, int dailyDrawTimes, int leftDrawTimes, int vipDrawTimes)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            if (num != 1 && num != 10)
            {
                return CodeDef.Data_Error;
            }
            if (num == 1 && !freeDraw)
            {
                return null;
            }
            int item = theme.GetConfig().GetItem();
            if (item > 0 && role.GetItemNum(item) >= num)
            {
                return null;
            }
            if (num > Math.Max(0, DailyDiamondDraws - dailyDrawTimes) + leftDrawTimes + vipDrawTimes)
            {
                return CodeDef.Activity_NoTimes;
            }
            return role.CheckDiamond(num * DrawDiamond) ? null : CodeDef.NotEnough_Diamond;
        }

        public static string CheckHeroDraw(this ThemeComponent self, Role role, ThemeHeroDraw theme, int num)
        {
            return CheckDrawCost(role, theme, theme?.FreeDraw == true, num, theme?.DailyDrawTimes ?? 0, theme?.LeftDrawTimes ?? 0, theme?.VipDrawTimes ?? 0);
        }

        /// <summary>
        /// A wish or shape draw needs its wish set (a hero and a pool of the theme).
        /// </summary>
        public static string CheckWishDraw(this ThemeComponent self, Role role, ThemeWishDraw theme, int num)
        {
            string err = CheckDrawCost(role, theme, theme?.FreeDraw == true, num, theme?.DailyDrawTimes ?? 0, theme?.LeftDrawTimes ?? 0, theme?.VipDrawTimes ?? 0);
            if (err != null)
            {
                return err;
            }
            if (WishDrawHeroConfigCategory.Instance.GetConfig(theme.ID, theme.ProgValue) == null || WishDrawPropConfigCategory.Instance.GetPool(theme.ID, theme.ProgValue) == null)
            {
                return CodeDef.Data_Error;
            }
            return null;
        }

        public static string CheckSetWishDraw(this ThemeComponent self, Role role, ThemeWishDraw theme, int wish)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            return WishDrawHeroConfigCategory.Instance.GetConfig(theme.ID, wish) == null ? CodeDef.Data_Error : null;
        }

        public static string CheckGetWishDrawTimesReward(this ThemeComponent self, Role role, ThemeWishDraw theme, int times)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            if (WishDrawTimesConfigCategory.Instance.GetConfig(theme.ID, times) == null)
            {
                return CodeDef.Data_Error;
            }
            if (theme.ProgValue3 < times)
            {
                return CodeDef.Activity_NotFinish;
            }
            return theme.IsBonused(times) ? CodeDef.Activity_Bonused : null;
        }

        public static string CheckRankThumb(this ThemeComponent self, Role role, ThemeRank theme)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            return theme.ProgValue >= CommonConfig.ThemeRankThumbTimes ? CodeDef.Activity_NoTimes : null;
        }

        /// <summary>
        /// The chapter (cond) is a row of the collection book.
        /// </summary>
        public static string CheckDisplayBattle(this ThemeComponent self, Role role, ThemeDisplay theme, int cond)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            return theme.GetConfig(cond) == null ? CodeDef.Data_Error : null;
        }

        /// <summary>
        /// A reward row of the theme not taken yet.
        /// </summary>
        public static string CheckBonus(this ThemeComponent self, Role role, int themeId, int bonusId)
        {
            Theme theme = role.GetTheme(themeId);
            if (theme == null || theme.IsExpired())
            {
                return CodeDef.Activity_Over;
            }
            if (theme.GetConfig(bonusId) == null)
            {
                return CodeDef.Data_Error;
            }
            return theme.IsBonused(bonusId) ? CodeDef.Activity_Bonused : null;
        }

        public static string CheckRedPacketSend(this ThemeComponent self, Role role, ThemeRedPacket theme, int cfgId, int share)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            if (!ListHelper.Contains(RedPacketConfigCategory.Instance.Get(cfgId).Shares, share))
            {
                return CodeDef.Data_Error;
            }
            return role.CheckCostX(cfgId, 1);
        }

        public static string CheckRedPacketReward(this ThemeComponent self, Role role, ThemeRedPacket theme)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            return role.Daily.RedPacketDailyTimes >= RedPacketComponentSystem.DailyGrabTimes ? CodeDef.Activity_NoTimes : null;
        }

        public static string CheckBossRelayBuy(this ThemeComponent self, Role role, BossRelayBattle theme, int num)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            if (num < 1 || theme.BuyTimes + num > CommonConfig.BossRelayBuyLimit)
            {
                return CodeDef.Activity_NoTimes;
            }
            return role.CheckDiamond(num * 200) ? null : CodeDef.NotEnough_Diamond;
        }

        /// <summary>
        /// Battles left: the daily ones and those bought, less those fought (ProgValue).
        /// </summary>
        public static string CheckBossRelayBattle(this ThemeComponent self, Role role, BossRelayBattle theme)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            return theme.ProgValue >= CommonConfig.BossRelayDailyTimes + theme.BuyTimes ? CodeDef.Activity_NoTimes : null;
        }

        /// <summary>
        /// num draws of 1 to 10, each paid with one of the theme's item.
        /// </summary>
        public static string CheckHalloweenDraw(this ThemeComponent self, Role role, HalloweenDraw theme, int num)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            if (num < 1 || num > 10)
            {
                return CodeDef.Data_Error;
            }
            return role.CheckCostX(theme.GetConfig().GetItem(), num);
        }

        /// <summary>
        /// Draws num times from the theme's rows by Weight, paying costNum of its item costIndex
        /// a draw: each row drawn gives its reward, and extraItems ((item, count) pairs) come with
        /// every draw. False when the theme has nothing to draw.
        /// </summary>
        public static async ETTask<bool> DoDraw(this ThemeComponent self, Role role, Theme theme, int num, int[] extraItems, int costIndex, int costNum)
        {
            await ETTask.CompletedTask;
            ThemesConfig config = theme.GetConfig();
            var pool = new List<ThemeConfig>(theme.GetConfigs().Values).FindAll(c => c.Weight > 0);
            if (pool.Count == 0 || costIndex >= config.GetItems().Length)
            {
                return false;
            }
            role.CostItem(config.GetItems()[costIndex], costNum * num, config.Name);
            for (int i = 0; i < num; i++)
            {
                role.GiveBonus(RandomX.I.Select(pool, c => c.Weight).GetBonusInfos(), config.Name);
                for (int j = 0; extraItems != null && j + 1 < extraItems.Length; j += 2)
                {
                    role.GiveBonus(extraItems[j], extraItems[j + 1], config.Name);
                }
            }
            self.TryInsertRank(role, theme, theme.ProgValue3 + num);
            return true;
        }

        /// <summary>
        /// Plays of a mini game: the daily ones, and (stacking game) those bought.
        /// </summary>
        public static string CheckJumpMapGameStart(this ThemeComponent self, Role role, ThemeJumpMapGame theme, int level)
        {
            if (theme == null || theme.IsExpired())
            {
                return CodeDef.Activity_Over;
            }
            if (level < 1 || level > 3)
            {
                return CodeDef.Data_Error;
            }
            int buyTimes = (theme as ThemeMergeBigWatermelon)?.BuyTimes ?? 0;
            return theme.JoinTimes >= CommonConfig.MiniGameDailyTimes + buyTimes ? CodeDef.Activity_NoTimes : null;
        }

        /// <summary>
        /// A level is open by Step (levels 2 and 3 from steps 2 and 4).
        /// </summary>
        public static string CheckMergeBigWatermelonStart(this ThemeComponent self, Role role, ThemeMergeBigWatermelon theme, int level)
        {
            string err = self.CheckJumpMapGameStart(role, theme, level);
            if (err != null)
            {
                return err;
            }
            return level > theme.Step / 2 + 1 ? CodeDef.Activity_Locked : null;
        }

        public static string CheckMergeBigWatermelonBuy(this ThemeComponent self, Role role, ThemeMergeBigWatermelon theme, int num)
        {
            if (theme == null || theme.IsExpired())
            {
                return CodeDef.Activity_Over;
            }
            if (num < 1 || theme.BuyTimes + num > CommonConfig.MergeBigWatermelonBuyLimit)
            {
                return CodeDef.Activity_NoTimes;
            }
            return role.CheckDiamond(num * 50) ? null : CodeDef.NotEnough_Diamond;
        }

        private static string CheckMergeBigWatermelonRun(ThemeMergeBigWatermelon theme, int type, long seed)
        {
            if (theme == null || theme.IsExpired())
            {
                return CodeDef.Activity_Over;
            }
            if (seed <= 0 || seed != theme.Seed)
            {
                return CodeDef.Battle_NotMatch;
            }
            return type == 1 || type == 2 ? null : CodeDef.Data_Error;
        }

        public static string CheckMergeBigWatermelonPropUse(this ThemeComponent self, Role role, ThemeMergeBigWatermelon theme, int type, long seed)
        {
            string err = CheckMergeBigWatermelonRun(theme, type, seed);
            if (err != null)
            {
                return err;
            }
            return GetMergeBigWatermelonPropTimes(theme, type) <= 0 ? CodeDef.Activity_NoTimes : null;
        }

        public static string CheckMergeBigWatermelonPropBuy(this ThemeComponent self, Role role, ThemeMergeBigWatermelon theme, int type, long seed)
        {
            string err = CheckMergeBigWatermelonRun(theme, type, seed);
            if (err != null)
            {
                return err;
            }
            if (GetMergeBigWatermelonPropBuyTimes(theme, type) >= GetMergeBigWatermelonPropBuyLimit())
            {
                return CodeDef.Activity_NoTimes;
            }
            return role.CheckDiamond(GetMergeBigWatermelonPropCost()) ? null : CodeDef.NotEnough_Diamond;
        }

        /// <summary>
        /// How many times a run may buy each prop.
        /// </summary>
        public static int GetMergeBigWatermelonPropBuyLimit()
        {
            return CommonConfig.MergeBigWatermelonPropBuyLimit;
        }

        /// <summary>
        /// Diamonds a prop costs.
        /// </summary>
        public static int GetMergeBigWatermelonPropCost()
        {
            return CommonConfig.MergeBigWatermelonPropCost;
        }

        /// <summary>
        /// The run's uses left of a prop: type 1 shake, 2 buoyancy.
        /// </summary>
        public static int GetMergeBigWatermelonPropTimes(ThemeMergeBigWatermelon theme, int type)
        {
            return type == 1 ? theme.RunShakePropTimes : type == 2 ? theme.RunBuoyancyPropTimes : 0;
        }

        public static void SetMergeBigWatermelonPropTimes(ThemeMergeBigWatermelon theme, int type, int times)
        {
            if (type == 1)
            {
                theme.RunShakePropTimes = times;
            }
            else if (type == 2)
            {
                theme.RunBuoyancyPropTimes = times;
            }
        }

        public static int GetMergeBigWatermelonPropBuyTimes(ThemeMergeBigWatermelon theme, int type)
        {
            return type == 1 ? theme.RunShakePropBuyTimes : type == 2 ? theme.RunBuoyancyPropBuyTimes : 0;
        }

        public static void SetMergeBigWatermelonPropBuyTimes(ThemeMergeBigWatermelon theme, int type, int times)
        {
            if (type == 1)
            {
                theme.RunShakePropBuyTimes = times;
            }
            else if (type == 2)
            {
                theme.RunBuoyancyPropBuyTimes = times;
            }
        }
    }
}

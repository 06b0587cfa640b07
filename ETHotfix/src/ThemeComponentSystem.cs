/*
 * Handles a role's requests on its event themes: shops, free rewards, score and level purchases,
 * gacha draws with guarantees, rank thumbs, assignments, a collection-book battle, a gift choice,
 * and the checks for several mini games. Each CMD_ method reads its arguments from the request
 * DData and runs a Check* method, which answers an error code or null. Only when the check answers
 * null does it change the role's theme and answer a DData response. Themes keep their state in
 * generic slots (ProgValue, ProgValue2, ProgValue3, flags and counters), and each theme type gives
 * those slots its own meaning. The gacha commands charge without checking stock again, so their
 * check must run first; rank scores are sent without waiting.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static partial class ThemeComponentSystem
    {
        /// <summary>
        /// Reads the theme id, the row number ("no") and the count, and runs CheckShop. That check
        /// covers an open theme, a priced row, a count of 1 to 99, the purchase limit, any gift
        /// choice and the cost. Only then does a new ThemeHandler for the theme make the purchase.
        /// An error from either step becomes a common error response, and nothing after that step
        /// runs.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_SHOP(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            int no = args.QueryInt("no");
            int num = args.QueryInt("num");

            #region 检查
            string err = CheckShop(self, role, tid, no, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion
            var handler = GetHandler(self, tid);
            err = handler.DoShop(role, no, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }

            await ETTask.CompletedTask;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// A row without a price is taken for free at most once: CheckBonusFree rejects priced rows
        /// and rows already taken, and the handler's DoFreeBonus grants the row.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_BONUS_FREE(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            int no = args.QueryInt("no");

            #region 检查
            string err = CheckBonusFree(self, role, tid, no);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            var handler = GetHandler(self, tid);
            err = handler.DoFreeBonus(role, no);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }

            await ETTask.CompletedTask;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Only raises the theme's NewFlag. An id the role has no theme for answers a common error
        /// without a code.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_SET_NEW(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");

            var theme = role.GetTheme(tid);
            if (theme == null)
            {
                return ResponseUtil.CommonError();
            }
            theme.NewFlag = true;

            await ETTask.CompletedTask;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Marks the memory as viewed by setting ProgValue to 1 when it is 0 or below. Any higher
        /// value is kept, so repeated calls change nothing after the first.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_TIMEMEMORY_VIEWED(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");

            var theme = role.GetTheme(tid);
            if (theme == null)
            {
                return ResponseUtil.CommonError();
            }
            if (theme.ProgValue <= 0)
            {
                theme.ProgValue = 1;
            }

            await ETTask.CompletedTask;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// GetTheme&lt;ThemeFavorPass&gt; can give null. The check goes through IsOpen, which
        /// rejects null before the theme is written.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_SET_FAVOR_PASS(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeFavorPass>(tid);
            int index = args.QueryInt("index");

            #region 检查
            // Requires the index to be a position in the hero list of the theme's group; for
            // example, a list of 3 heroes allows 0, 1 and 2.
            string err = CheckSetFavorPass(self, theme, index);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion
            theme.NewFlag = true;
            // ProgValue2 holds the chosen hero's position in that list.
            theme.ProgValue2 = index;
            return ResponseUtil.Success;
        }
        /// <summary>
        /// Like the favor pass, but it also copies into ProgValue the role's record under key 1507
        /// for the chosen hero. The hero id comes from HeroList[index], and the check has already
        /// bounded the index.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_HERO_GRADE_FAVOR(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeHeroGrade>(tid);
            int index = args.QueryInt("index");

            #region 检查
            string err = CheckSetFavorHeroGrade(self, theme, index);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            // The group row is read again after the check; if it is missing here the answer is
            // Data_Error and nothing is changed.
            var heroGradeFavorConfig = ThemeHeroFavorConfigCategory.Instance.Get(theme.GetConfig().GroupId);
            if (heroGradeFavorConfig == null)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            theme.NewFlag = true;
            theme.ProgValue2 = index;
            // For example, with HeroList {a, b, c} and index 1, ProgValue becomes the role's
            // record for hero b.
            theme.ProgValue = role.GetRecord(1507, heroGradeFavorConfig.HeroList[index]);
            return ResponseUtil.Success;
        }
        #region 购买积分
        /// <summary>
        /// 购买积分(确保是物品主题)
        /// </summary>
        public static async ETTask<DData> CMD_THEME_BUY_SCORE(this ThemeComponent self, Role role, DData args)
        {
            // A missing theme gives null here. "is ThemeLevelVip" is then false and CheckBuyScore
            // runs, and its IsOpen answers Activity_Over.
            int tid = args.QueryInt("id");
            var theme = role.GetTheme(tid);
            int num = args.QueryInt("num");

            #region 检查
            string err = null;
            // Level-pass themes also cap the levels that can be bought; other themes only check
            // the price and the diamonds.
            if (theme is ThemeLevelVip)
            {
                err = CheckBuyLevelScore(self, role, theme, num);
            }
            else
            {
                err = CheckBuyScore(self, role, theme, num);
            }
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            // The handler that buys the score is a new object for this call; no handler state
            // outlives the request.
            var handler = GetHandler(self, tid);
            err = handler.DoBuyScore(role, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }

            return ResponseUtil.Success;
        }
        #endregion

        #region 抽取英雄
        /// <summary>
        /// A hero gacha draw of 1 or 10. CheckHeroDraw validates the payment, and the cost is
        /// charged before the draw. A single draw whose free use is still open costs nothing.
        /// Otherwise the theme's item pays if the role holds enough for every draw, and else
        /// diamonds pay. The counters that drive the draw (ProgValue and ProgValue2) are handed to
        /// Role.TryDraw and written back afterwards, so they carry over from one request to the
        /// next.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_HERO_DRAW(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeHeroDraw>(tid);
            int num = args.QueryInt("num");
            #region 检查
            string err = CheckHeroDraw(self, role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion
            bool isFree = false;
            int cost = 0, costNum = 0;
            var themes = theme.GetConfig();
            // FreeDraw means the free single draw is used up. Setting it here makes the next
            // single draw a paid one.
            if (num == 1 && !theme.FreeDraw)
            {
                isFree = true;
                theme.FreeDraw = true;
            }
            else
            {
                cost = themes.GetItem();
                // The item pays only if the role has enough for every draw. With 7 items and num
                // 10, the items are untouched and the whole draw is paid in diamonds.
                if (role.GetItemNum(cost) >= num)
                {
                    costNum = num;
                    role.CostItem(cost, num, themes.Name, true);
                }
                else
                {
                    // Diamonds cost num × DrawDiamond (10 draws cost 2700). The draws then use up
                    // the allowances in order: the daily ones, then LeftDrawTimes, then
                    // VipDrawTimes.
                    cost = Role.Diamond;
                    costNum = num * DrawDiamond;
                    role.UseDiamond(costNum, themes.Name);
                    int residue = num;
                    // Worked example: DailyDrawTimes 15, LeftDrawTimes 3, VipDrawTimes 5, num 10.
                    // The daily share is 5 (DailyDrawTimes becomes 20, residue 5), then 3 come
                    // from LeftDrawTimes (it becomes 0, residue 2), and VipDrawTimes drops from 5
                    // to 3.
                    int dailyLeft = DailyDiamondDraws - theme.DailyDrawTimes;
                    if (dailyLeft > 0)
                    {
                        int dailyUse = Math.Min(num, dailyLeft);
                        theme.DailyDrawTimes += dailyUse;
                        residue -= dailyUse;
                    }
                    if (residue > 0)
                    {
                        int leftUse = Math.Min(residue, theme.LeftDrawTimes);
                        if (leftUse > 0)
                        {
                            theme.LeftDrawTimes -= leftUse;
                            residue -= leftUse;
                        }
                    }
                    if (residue > 0)
                    {
                        // CheckDrawCost rejected any num above the sum of the three allowances, so
                        // with the same counters the remainder fits into VipDrawTimes.
                        theme.VipDrawTimes -= residue;
                    }
                }
            }

            #region 抽取
            // ProgValue2 and ProgValue go in as the draw's normal and special counts. TryDraw
            // updates them through the ref parameter, and the two lines after the draw store them
            // back.
            var drawParam = new DrawParam(
                theme.ProgValue2,
                20,
                theme.ProgValue,
                120,
                themes.RefConfig
            );
            // The record gets the paying item and the amount charged; a free draw records cost 0
            // and amount 0.
            drawParam.SetRecord(theme.ID, cost, costNum, theme.StartTime);
            drawParam.SetExtra(90, HornType.ThemeDraw, isFree);
            var result = role.TryDraw(DrawType.Theme, num, ref drawParam, themes.Name);
            theme.ProgValue = drawParam.SpecialTimes;
            theme.ProgValue2 = drawParam.NormalTimes;
            #endregion
            // The theme's second item comes with every draw, free or paid, one per draw.
            role.AddItem(themes.GetItem2(), num, themes.Name);
            // The response is TryDraw's result with the bonuses the role gained attached under
            // "bonus".
            result.Set("bonus", role.ExportBonus());
            return result;
        }
        #endregion

        #region 排行榜点赞
        /// <summary>
        /// ProgValue counts the thumbs given on this rank theme. CheckRankThumb stops it at
        /// CommonConfig.ThemeRankThumbTimes, and each thumb gives 30 diamonds.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_RANK_THUMB(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeRank>(tid);

            #region 检查
            string err = CheckRankThumb(self, role, theme);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            theme.ProgValue++;
            var themes = theme.GetConfig();
            role.GiveBonus(Role.Diamond, 30, themes.Name);

            return ResponseUtil.Success;
        }
        #endregion

        #region 愿望扭蛋设定概率
        /// <summary>
        /// Stores the chosen wish in ProgValue. The wish later selects both the hero config and the
        /// prop pool of every wish or shape draw. This check only confirms the hero config;
        /// CheckWishDraw also confirms the pool before each draw.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_WISH_DRAW_SET(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeWishDraw>(tid);
            int wish = args.QueryInt("wish");

            #region 检查
            string err = CheckSetWishDraw(self, role, theme, wish);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            theme.ProgValue = wish;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Charges a wish or shape draw by the same rules as the hero draw: a single draw is free
        /// once, then the theme's item, then diamonds, which use up the daily, left and VIP
        /// allowances in that order. CheckWishDraw must have passed first, because nothing here
        /// checks stock again.
        /// </summary>
        private static (bool isFree, int cost, int costNum) CostWishDraw(Role role, ThemeWishDraw theme, int times)
        {
            int cost = 0, costNum = 0;
            var config = theme.GetConfig();
            if (times == 1 && !theme.FreeDraw)
            {
                theme.FreeDraw = true;
            }
            else
            {
                cost = config.GetItem();
                if (role.GetItemNum(cost) >= times)
                {
                    costNum = times;
                    role.CostItem(cost, times, config.Name, true);
                }
                else
                {
                    cost = Role.Diamond;
                    costNum = times * DrawDiamond;
                    role.UseDiamond(costNum, config.Name);
                    int residue = times;
                    int dailyLeft = DailyDiamondDraws - theme.DailyDrawTimes;
                    if (dailyLeft > 0)
                    {
                        int dailyUse = Math.Min(times, dailyLeft);
                        theme.DailyDrawTimes += dailyUse;
                        residue -= dailyUse;
                    }
                    if (residue > 0)
                    {
                        int leftUse = Math.Min(residue, theme.LeftDrawTimes);
                        if (leftUse > 0)
                        {
                            theme.LeftDrawTimes -= leftUse;
                            residue -= leftUse;
                        }
                    }
                    if (residue > 0)
                    {
                        theme.VipDrawTimes -= residue;
                    }
                }
            }
            // isFree is taken from cost still being 0, and only the free path leaves cost at 0.
            return (cost == 0, cost, costNum);
        }

        /// <summary>
        /// Runs a wish gacha of 1 or 10 draws on the pool chosen by the wish (ProgValue). Each draw
        /// tries these in order, and the first that applies wins: the hero guarantee on the normal
        /// counter, the role's diamond guarantee, a first-time item guarantee, and then a weighted
        /// random pick. Afterwards the counters are updated, the reward is given, broadcast and
        /// logged. ProgValue2 (draws since the last hero), the per-prop counters and ProgValue3
        /// (total draws) are saved back only after the loop.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_WISH_DRAW(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeWishDraw>(tid);
            int num = args.QueryInt("num");

            #region 检查
            string err = CheckWishDraw(self, role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            var (isFree, cost, costNum) = CostWishDraw(role, theme, num);
            #region 执行抽奖
            var config = theme.GetConfig();
            // The pool of props depends on the wish, so changing the wish swaps both the pool and
            // the hero config below.
            var gachaProp = WishDrawPropConfigCategory.Instance.GetPool(theme.ID, theme.ProgValue);
            Dictionary<int, int> firstGuardTimes = null;
            var drawTimes = new Dictionary<int, int>();
            for (int i = 0; i < gachaProp.Count; i++)
            {
                // firstGuardTimes maps a prop's Index to the total draw count at which that prop
                // is forced. Only props with a first-time guarantee that has not yet been used are
                // kept. The map is created only when such a prop exists.
                if (gachaProp[i].ItemFirstGuardTimes > 0 && !theme.CheckFirstItemGuard(gachaProp[i].Index))
                {
                    if (firstGuardTimes == null)
                    {
                        firstGuardTimes = new Dictionary<int, int>();
                    }
                    firstGuardTimes.Add(gachaProp[i].Index, gachaProp[i].ItemFirstGuardTimes);
                }
                // drawTimes tracks draws since each prop was last drawn, but only for the hero
                // (Index 0) and for props with a Threshold. It is keyed by the prop's position in
                // the pool and loaded from the theme's 1-based slots (position + 1).
                if (gachaProp[i].Threshold > 0 || gachaProp[i].Index == 0)
                {
                    drawTimes.Add(i, theme.GetDrawTimes(i + 1));
                }
            }
            var heroConfig = WishDrawHeroConfigCategory.Instance.GetConfig(theme.ID, theme.ProgValue);
            var logUID = RadixHelper.UID(IdGenerater.GenerateId());
            var logHeros = new[] { heroConfig.Hero };
            var chargeType = string.Empty;

            // The charge type selects zone or distributed broadcasts and the server log record;
            // ThemeIds other than these three leave it empty.
            switch (config.ThemeId)
            {
                case 30:
                    {
                        chargeType = "p7";
                        break;
                    }
                case 31:
                    {
                        chargeType = "p8";
                        break;
                    }
                case 47:
                    {
                        chargeType = "p9";
                        break;
                    }
            }
            int[] chargeNums = null;
            int[] results = new int[num];
            int[] rewards = new int[num];
            // Local copies of the counters are used during the loop. normalTimes is the draw count
            // since the last hero, totalTimes is the total before this request, and guardTimes is
            // the hero's guarantee count.
            int normalTimes = theme.ProgValue2;
            int totalTimes = theme.ProgValue3;
            int guardTimes = heroConfig.GuradTimes;
            for (int i = 0; i < num; i++)
            {
                // Values from before this draw, kept for the draw log.
                int playerOldGuardTimes = normalTimes;
                int heroOldGuardTimes = theme.LastHeroGuardTimes;
                bool isHero = false;
                normalTimes++;
                WishDrawPropConfig drawnProp = null;
                // The hero is forced once normalTimes reaches the guarantee: guardTimes, or
                // NextGuardTimes when that is set and smaller. Example: guardTimes 90 and
                // NextGuardTimes 0, so with normalTimes at 89 before this draw it becomes 90 and
                // the hero is drawn. With NextGuardTimes 70, the hero comes at 70.
                if (normalTimes >= (theme.NextGuardTimes > 0 ? Math.Min(theme.NextGuardTimes, guardTimes) : guardTimes))
                {
                    drawnProp = gachaProp[0];
                    isHero = true;
                }
                else
                {
                    // The role's diamond-guarantee counter advances only on draws that the hero
                    // guarantee did not decide.
                    role.DrawInfo.AddDiamondTotalTimes();
                    if (role.DrawInfo.CheckDiamondGuard())
                    {
                        // The forced diamond prop is the first one in the pool giving 20000
                        // diamonds; if the pool has none, the draw goes on to the next rule.
                        for (int j = 0; j < gachaProp.Count; j++)
                        {
                            if (gachaProp[j].ItemId == Role.Diamond && gachaProp[j].Num == 20000)
                            {
                                drawnProp = gachaProp[j];
                                break;
                            }
                        }
                    }
                    if (drawnProp == null && firstGuardTimes != null)
                    {
                        foreach (var kv in firstGuardTimes)
                        {
                            // Counts this draw into the total: with totalTimes 48 and the second
                            // draw of the batch (i 1), 48 + 2 = 50 meets a guarantee at 50. The
                            // first matching entry in the map's order wins.
                            if (totalTimes + i + 1 >= kv.Value && !theme.CheckFirstItemGuard(kv.Key))
                            {
                                // The prop's Index is used as its position in the pool, so the two
                                // must match for this lookup.
                                drawnProp = gachaProp[kv.Key];
                                break;
                            }
                        }
                    }
                    if (drawnProp == null)
                    {
                        // luckyFactor is 1 only when the last hero came after fewer than 50 draws
                        // (and not 0). In that case the hero's weight is cut early in the cycle;
                        // otherwise the weight is not cut.
                        int luckyFactor = heroOldGuardTimes == 0 || heroOldGuardTimes >= 50 ? 0 : 1;
                        drawnProp = RandomX.I.Select(gachaProp, (p, j) =>
                        {
                            if (p.Index == 0)
                            {
                                // The hero's weight by draws since it was last drawn. Below 30 it
                                // is Weight − ⌊Weight × 0.75⌋ × luckyFactor, so 100 becomes 25
                                // when lucky and stays 100 otherwise. Below 80 it loses half when
                                // lucky (100 becomes 50). From guardTimes − 20 on it is tripled.
                                // Because the tests run in order, the first two cases win over the
                                // tripling when they overlap.
                                if (drawTimes[j] < 30)
                                {
                                    return p.Weight - (int)(p.Weight * 0.75f) * luckyFactor;
                                }
                                else if (drawTimes[j] < 80)
                                {
                                    return p.Weight - (int)(p.Weight * 0.5f) * luckyFactor;
                                }
                                else if (drawTimes[j] >= guardTimes - 20)
                                {
                                    return p.Weight * 3;
                                }

                                return p.Weight;
                            }
                            else
                            {
                                // A prop with a Threshold ramps up in a straight line after it is
                                // drawn. Example: Weight 40 and Threshold 10 give weight 20 after
                                // 5 draws and 0 right after it was drawn; from 10 draws on, the
                                // full 40 applies.
                                if (p.Threshold > 0 && drawTimes[j] < p.Threshold)
                                {
                                    return drawTimes[j] * p.Weight / p.Threshold;
                                }

                                return p.Weight;
                            }
                        }
                        );
                    }
                }

                // Every tracked counter advances by one on each draw. The drawn prop's counter
                // then goes back to 0. The reset uses drawnProp.Index as the key, so again Index
                // must equal the position in the pool.
                foreach (int key in drawTimes.Keys)
                {
                    drawTimes[key] += 1;
                }
                if (drawTimes.ContainsKey(drawnProp.Index))
                {
                    drawTimes[drawnProp.Index] = 0;
                }
                // Any hero, whether forced or random, records the count it came at in
                // LastHeroGuardTimes and restarts normalTimes. That count drives luckyFactor on
                // later draws.
                if (drawnProp.Index == 0)
                {
                    theme.LastHeroGuardTimes = normalTimes;//记录角色抽取大保底次数
                    theme.NextGuardTimes = 0;
                    normalTimes = 0;
                    #region 下次抽取四号大保底
                    // Only a forced hero sets a new, shorter guarantee for the next hero: the hero
                    // config's guarantee minus one of the two CommonConfig.ThemeDrawNextGuard
                    // offsets, as RandomX.I.Select picks from the two values.
                    if (isHero)
                    {
                        int num1 = heroConfig.GuradTimes - CommonConfig.ThemeDrawNextGuard[0];
                        int num2 = heroConfig.GuradTimes - CommonConfig.ThemeDrawNextGuard[1];
                        theme.NextGuardTimes = RandomX.I.Select(num1, num2);
                    }
                    #endregion
                }
                #region 钻石特殊保底
                // Drawing the 20000-diamond prop, whether forced or random, restarts the role's
                // diamond guarantee.
                if (drawnProp.ItemId == Role.Diamond && drawnProp.Num == 20000)
                {
                    role.DrawInfo.ResetDiamondGuardTimes();
                }
                #endregion
                #region 首次抽取保底
                // Marks a first-time prop as given, so it is neither forced again nor kept in
                // firstGuardTimes on later requests.
                if (drawnProp.ItemFirstGuardTimes > 0 && !theme.CheckFirstItemGuard(drawnProp.Index))
                {
                    theme.SetFirstItemGuard(drawnProp.Index);
                }
                #endregion
                results[i] = drawnProp.Index;
                // The hero slot (Index 0) gives the wish's hero instead of the prop's item; a Num
                // of 0 or below counts as 1.
                int itemId = drawnProp.Index == 0 ? heroConfig.Hero : drawnProp.ItemId;
                int itemNum = drawnProp.Num > 0 ? drawnProp.Num : 1;
                #region 发放奖励
                // A random prop is a box that is opened at once. When it yields exactly one entry,
                // that entry becomes the reported item and amount. Any other result is logged, and
                // the box id and count are reported instead.
                if (drawnProp.IsRandom)
                {
                    role.UseBox(itemId, itemNum, config.Name, out var gift);
                    if (gift.Count == 1)
                    {
                        foreach (var ins in gift)
                        {
                            itemId = ins.Key;
                            itemNum = ins.Value;
                        }
                    }
                    else
                    {
                        Log.Error($"抽取到错误物品{itemId},{itemNum}");
                    }
                }
                else
                {
                    role.GiveBonus(itemId, itemNum, config.Name, 1);
                }
                rewards[i] = itemId;
                // chargeNums is created only when the charge record is on and some reward has more
                // than one unit. Draws that gave a single unit keep 0 in their slot.
                if (VER.EnableChargeRecord && itemNum > 1)
                {
                    if (chargeNums == null)
                    {
                        chargeNums = new int[num];
                    }
                    chargeNums[i] = itemNum;
                }
                #endregion
                #region 广播
                if (drawnProp.IsBroadcast)
                {
                    // The hero slot uses its own horn type. Zone-server charge types broadcast
                    // within the zone; all others, including the empty type, use SendDist.
                    var horn = drawnProp.Index == 0 ? HornType.WishDrawHero : HornType.WishDraw;
                    if (LogRecordType.IsZoneServerRecord(chargeType))
                    {
                        Api.Horn.SendZone(horn, role.Name, config.Id, itemId, itemNum);
                    }
                    else
                    {
                        Api.Horn.SendDist(horn, role.Name, config.Id, itemId, itemNum);
                    }
                    Api.LogRecord.SendServer(chargeType, config.Id, role.Name, itemId, itemNum);
                }
                #endregion
                // Each draw is logged under one UID shared by the batch, with its 1-based
                // position, the counters before and after, and whether the batch was free.
                DA.LogDraw(role.Player, logUID, 99, num, logHeros, i + 1, itemId, isHero, playerOldGuardTimes, normalTimes, isFree);
            }
            var specialItems = config.GetItems();
            var ret = new DData();
            // When the config names a second item, each draw also gives 10 of it (100 for a
            // 10-draw), and the response reports the item and the amount.
            if (specialItems.Length >= 2 && specialItems[1] > 0)
            {
                role.GiveBonus(specialItems[1], num * 10, config.Name, 1);
                ret.SetInt("item", specialItems[1]);
                ret.SetInt("num", num * 10);
            }
            // The counters are stored only now. A batch therefore reads the stored values once,
            // and the guarantee count carries over to later requests.
            theme.ProgValue2 = normalTimes;
            foreach (var kv in drawTimes)
            {
                theme.SetDrawTimes(kv.Key + 1, kv.Value);
            }
            #region 计数与排行榜
            // ProgValue3 counts all wish draws. It gates the rewards of
            // CMD_THEME_WISH_TIMES_REWARD and is the rank score.
            theme.ProgValue3 += num;
            TryInsertRank(self, role, theme, theme.ProgValue3, 0);
            #endregion
            #endregion
            ret.Set("cards", results);
            ret.Set("keys", rewards);
            // Only paid draws are sent to the charge record.
            if (VER.EnableChargeRecord && !isFree)
            {
                Api.LogRecord.SendDraw(role.ActorId, theme.ID, theme.StartTime, cost, costNum, rewards, chargeNums);
            }
            return ret;
        }
        #endregion

        #region 形态扭蛋
        /// <summary>
        /// A shape gacha on a ThemeWishDraw, with the same check, charge, reward, broadcast and
        /// save steps as the wish draw. The pick itself is left to DrawHelper.DrawThemeShape. That
        /// helper updates the normal count, the total count, the ten-draw guarantee prop and the
        /// last-guarantee flag through ref parameters, and these are written back to the theme
        /// after the loop.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_SHAPE_DRAW(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeWishDraw>(tid);
            int num = args.QueryInt("num");

            #region 检查
            string err = CheckWishDraw(self, role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            var (isFree, cost, costNum) = CostWishDraw(role, theme, num);
            var config = theme.GetConfig();
            var gachaProp = WishDrawPropConfigCategory.Instance.GetPool(theme.ID, theme.ProgValue);
            // tenGuardProps holds the props flagged IsTenGuard; the helper uses them, and
            // TenGuardProp, for its ten-draw guarantee.
            var tenGuardProps = new List<WishDrawPropConfig>();
            var drawTimes = new Dictionary<int, int>();
            for (int i = 0; i < gachaProp.Count; i++)
            {
                var prop = gachaProp[i];
                if (prop.Threshold > 0 || prop.Index == 0)
                {
                    drawTimes.Add(i, theme.GetDrawTimes(i + 1));
                }
                if (prop.IsTenGuard)
                {
                    tenGuardProps.Add(prop);
                }
            }
            var heroConfig = WishDrawHeroConfigCategory.Instance.GetConfig(tid, theme.ProgValue);
            var logUID = RadixHelper.UID(IdGenerater.GenerateId());
            var logHeros = new[] { heroConfig.Hero };
            var chargeType = string.Empty;
            // countThemeType names a theme type in the same group whose ProgValue also counts
            // these draws. It stays 0 for other ThemeIds.
            int countThemeType = 0;
            switch (config.ThemeId)
            {
                case 181:
                    {
                        chargeType = "p23";
                        countThemeType = 183;
                        break;
                    }
                case 196:
                    {
                        chargeType = "p24";
                        countThemeType = 198;
                        break;
                    }
            }
            int[] chargeNums = null;
            int[] results = new int[num];
            int[] rewards = new int[num];
            int normalTimes = theme.ProgValue2;
            int totalTimes = theme.ProgValue3;
            int tenGuardProp = theme.TenGuardProp;
            int guardTimes = heroConfig.GuradTimes;
            bool lastGuarantee = theme.GetLastGuarantee();
            for (int i = 0; i < num; i++)
            {
                int oldNormalTimes = normalTimes;
                // Unlike the wish draw, the diamond-guarantee counter advances on every draw here,
                // and the result of CheckDiamondGuard is passed to the helper.
                role.DrawInfo.AddDiamondTotalTimes();
                bool diamondGuard = role.DrawInfo.CheckDiamondGuard();
                // totalTimes is updated by the helper, so it replaces ProgValue3 below instead of
                // being added to it.
                var prop = DrawHelper.DrawThemeShape(tid, heroConfig.Hero, guardTimes, drawTimes, tenGuardProps, ref normalTimes, ref totalTimes, ref tenGuardProp, out bool isHero, RandomX.I, diamondGuard, ref lastGuarantee);
                results[i] = prop.Index;
                int itemId = prop.Index == 0 ? heroConfig.Hero : prop.ItemId;
                int itemNum = prop.Num > 0 ? prop.Num : 1;
                #region 发放奖励
                if (prop.IsRandom)
                {
                    role.UseBox(itemId, itemNum, config.Name, out var gift);
                    if (gift.Count == 1)
                    {
                        foreach (var ins in gift)
                        {
                            itemId = ins.Key;
                            itemNum = ins.Value;
                        }
                    }
                    else
                    {
                        Log.Error($"抽取到错误物品{itemId},{itemNum}");
                    }
                }
                else
                {
                    role.GiveBonus(itemId, itemNum, config.Name, 1);
                }
                #endregion
                #region 钻石特殊保底
                // The reset tests the prop's own ItemId and Num, not the reward a box may have
                // turned into.
                if (prop.ItemId == Role.Diamond && prop.Num == 20000)
                {
                    role.DrawInfo.ResetDiamondGuardTimes();
                }
                #endregion
                rewards[i] = itemId;
                if (VER.EnableChargeRecord && itemNum > 1)
                {
                    if (chargeNums == null)
                    {
                        chargeNums = new int[num];
                    }
                    chargeNums[i] = itemNum;
                }
                #region 广播
                if (prop.IsBroadcast)
                {
                    if (LogRecordType.IsZoneServerRecord(chargeType))
                    {
                        Api.Horn.SendZone(HornType.WishDraw, role.Name, config.Id, itemId, itemNum);
                    }
                    else
                    {
                        Api.Horn.SendDist(HornType.WishDraw, role.Name, config.Id, itemId, itemNum);
                    }
                    Api.LogRecord.SendServer(chargeType, config.Id, role.Name, itemId, itemNum);
                }
                #endregion
                DA.LogDraw(role.Player, logUID, 98, num, logHeros, i + 1, itemId, isHero, oldNormalTimes, normalTimes, isFree);
            }
            var specialItems = config.GetItems();
            var ret = new DData();
            if (specialItems.Length >= 2 && specialItems[1] > 0)
            {
                role.GiveBonus(specialItems[1], num * 10, config.Name, 1);
                ret.SetInt("item", specialItems[1]);
                ret.SetInt("num", num * 10);
            }
            // The saved state is the normal count, the ten-draw prop, the last-guarantee flag and
            // the per-prop counters, all as the helper left them.
            theme.ProgValue2 = normalTimes;
            theme.TenGuardProp = tenGuardProp;
            theme.SetLastGuarantee(lastGuarantee);
            foreach (var kv in drawTimes)
            {
                theme.SetDrawTimes(kv.Key + 1, kv.Value);
            }
            #region 计数与排行榜
            theme.ProgValue3 = totalTimes;
            TryInsertRank(self, role, theme, totalTimes, 0);
            // Adds num to the ProgValue of the group's counting theme, when the group has one and
            // the role holds it.
            var countConfig = config.Group.GetConfigByType(countThemeType);
            if (countConfig != null)
            {
                var countTheme = role.GetTheme(countConfig.Id);
                if (countTheme != null)
                {
                    countTheme.ProgValue += num;
                }
            }
            #endregion
            ret.Set("cards", results);
            ret.Set("keys", rewards);
            if (VER.EnableChargeRecord && !isFree)
            {
                Api.LogRecord.SendDraw(role.ActorId, theme.ID, theme.StartTime, cost, costNum, rewards, chargeNums);
            }
            return ret;
        }
        #endregion

        #region 愿望扭蛋累计送奖
        /// <summary>
        /// Gives the reward row for reaching a total draw count. The check requires the row to
        /// exist, ProgValue3 to be at least times, and the row not to be taken yet. The row is
        /// marked taken before its bonuses are given.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_WISH_TIMES_REWARD(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeWishDraw>(tid);
            int times = args.QueryInt("times");

            #region 检查
            string err = CheckGetWishDrawTimesReward(self, role, theme, times);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            theme.SetBonused(times);
            var config = theme.GetConfig();
            var timesConfig = WishDrawTimesConfigCategory.Instance.GetConfig(theme.ID, times);
            role.GiveBonus(timesConfig.GetBonusInfos(), config.Name);

            return ResponseUtil.Success;
        }
        #endregion

        #region 称王 
        /// <summary>
        /// Sets either the throne ("at" true) or the normal assignment. Balance(true) runs on the
        /// old assignment before it is replaced. The value gathered in ProgValue is then paid out
        /// as the theme's item, and the gathering restarts from now with ProgValue and BalanceValue
        /// at 0.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_ASSIGN_SET(this ThemeComponent self, Role role, DData args)
        {
            var theme = role.GetTheme<ThemeAssign>(args.QueryInt("id"));
            if (args.QueryBoolean("at"))
            {
                var items = args.QueryIntArray("items");
                #region 检查
                string err = CheckThemeAssignThroneSet(self, role, theme, items);
                if (err != null)
                {
                    return ResponseUtil.CommonError(err);
                }
                #endregion
                theme.Balance(true);
                theme.Thrones = items;
            }
            else
            {
                var items = args.QueryIntArray("items");
                #region 检查
                string err = CheckThemeAssignSet(self, role, theme, items);
                if (err != null)
                {
                    return ResponseUtil.CommonError(err);
                }
                #endregion
                theme.Balance(true);
                theme.Normal = items;
            }
            // The value is read before ProgValue is cleared, so it can be paid after the reset. A
            // value of 0 gives nothing.
            int value = theme.ProgValue;
            theme.ProgValue = 0;
            theme.BalanceValue = 0;
            theme.BalanceTime = 
            DateMgr.Game.Now;
            if (value > 0)
            {
                var themes = theme.GetConfig();
                role.GiveBonus(themes.GetItem(), value, themes.Name);
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Pays out the gathered ProgValue as the theme's item and clears it, but leaves the
        /// assignment and BalanceTime as they are. Each claim also adds 1 to the role's
        /// ThemeAssignGet progress.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_ASSIGN_GET(this ThemeComponent self, Role role, DData args)
        {
            var theme = role.GetTheme<ThemeAssign>(args.QueryInt("id"));

            #region 检查
            string err = CheckThemeAssignGet(self, role, theme);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion

            int value = theme.ProgValue;
            theme.ProgValue = 0;
            theme.BalanceValue = 0;
            var themes = theme.GetConfig();
            role.GiveBonus(themes.GetItem(), value, themes.Name);
            role.AddThemeProg(CountKind.ThemeAssignGet, 1);
            return ResponseUtil.Success;
        }
        #endregion

        #region 召唤
        /// <summary>
        /// 打开大地图 图鉴战斗流程
        /// </summary>
        public static async ETTask<DData> CMD_THEME_DISPLAY_BATTLE(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            var theme = role.GetTheme<ThemeDisplay>(tid);
            int cond = args.QueryInt("cond");
            #region 检查
            string err = CheckDisplayBattle(self, role, theme, cond);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            #endregion
            role.Player.Other.SetInt("ThemeDisplay", theme.ID);
            role.Player.Other.SetInt("ThemeDisplayBaseChapterConfig", cond);
            long seed = 0;
            return new DData("seed", seed);
        }
        #endregion

        #region 活动人气赠礼选择
        /// <summary>
        /// Chooses the gift group of reward row "no". The theme must be open and the row not taken.
        /// The choice is locked once any reward of the theme is taken (TotalBonused above 0). The
        /// group must exist in the theme's present-group table.
        /// </summary>
        public static async ETTask<DData> CMD_THEME_PERSENT_SELECT(this ThemeComponent self, Role role, DData args)
        {
            int tid = args.QueryInt("id");
            int no= args.QueryInt("no");
            int group = args.QueryInt("group");
            var theme = role.GetTheme<ThemePresent>(tid);
            if ( theme == null || !theme.IsOpening() )
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            if ( theme.IsBonused(no) )
            {
                return ResponseUtil.CommonError("Activity_Bonused");
            }
            if ( theme.TotalBonused() > 0 )
            {
                return ResponseUtil.CommonError("Theme_Bonus_CantChange");
            }
            var pgCategory = theme.GetConfig().GetCategory2<ThemePresentGroupConfigCategory>();
            if ( pgCategory.Get(group) == null )
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            theme.SetDrawBonus(no, group);
            return await ResponseUtil.SuccessTask();
        }
        #endregion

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

        /// <summary>
        /// A missing theme counts as closed, so every check built on this also handles a null
        /// theme.
        /// </summary>
        private static bool IsOpen(Theme theme)
        {
            return theme != null && theme.IsOpening();
        }

        /// <summary>
        /// Creates a new ThemeHandler for each call; nothing is cached per component.
        /// </summary>
        public static ThemeHandler GetHandler(this ThemeComponent self, int themeId)
        {
            return new ThemeHandler(themeId);
        }

        /// <summary>
        /// The schedule of a ranked theme, or null when the theme has no rank.
        /// </summary>
        public static ThemeRankHandler GetRankHandler(this ThemeComponent self, int themeId)
        {
            // A RankType of 0 means the theme has no rank.
            ThemesConfig config = ThemesConfigCategory.Instance.Get(themeId);
            return config == null || config.RankType == 0 ? null : new ThemeRankHandler(config);
        }

        /// <summary>
        /// Sends the role's score to the theme's board (the period: rankDate, else the theme's
        /// start) without waiting.
        /// </summary>
        public static void TryInsertRank(this ThemeComponent self, Role role, Theme theme, int score, long rankDate = 0)
        {
            // Starts the insert without awaiting it, so the command answers before the rank server
            // replies.
            self.TryInsertRankAsync(role, theme, score, rankDate).Coroutine();
        }

        public static async ETTask TryInsertRankAsync(this ThemeComponent self, Role role, Theme theme, int score, long rankDate)
        {
            ThemesConfig config = theme.GetConfig();
            if (config == null || config.RankType == 0)
            {
                return;
            }
            // The board is keyed by rank type, theme id and period (rankDate when nonzero, else
            // the theme's StartTime), and stores the role's score.
            await Api.Rank.InsertAsync(config.RankType, theme.ID, rankDate != 0 ? rankDate : theme.StartTime, role.Guid, score);
        }

        /// <summary>
        /// Validates a shop purchase of num units of row "no". Price is [cost item, cost per unit],
        /// so the role must afford Price[1] × num of item Price[0].
        /// </summary>
        public static string CheckShop(this ThemeComponent self, Role role, int tid, int no, int num)
        {
            Theme theme = role.GetTheme(tid);
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            ThemeConfig config = theme.GetConfig(no);
            // Rejects a missing row, a row without a full price, or a count outside 1 to 99.
            if (config?.Price == null || config.Price.Length < 2 || num < 1 || num > 99)
            {
                return CodeDef.Data_Error;
            }
            // ShopTimes counts earlier purchases of the row. With Limit 5, 3 bought and num 3, the
            // total of 6 exceeds the limit and the answer is Activity_Shopout. A Limit of 0 or
            // below means no limit.
            if (config.Limit > 0 && theme.ShopTimes.GetValueOrDefault(no) + num > config.Limit)
            {
                return CodeDef.Activity_Shopout;
            }
            // A gift that gives the role's choice is sold once the choice is made; a chain gift
            // of groups that exclude each other sells the chosen group's rows.
            if (theme is ThemeChainGift chain && chain.IsGroupMutex())
            {
                if (chain.SelectGroup <= 0)
                {
                    return "Theme_Gift_NoSelected";
                }
                // A row with Group 0 or below sells under any chosen group.
                if (config.Group > 0 && config.Group != chain.SelectGroup)
                {
                    return CodeDef.Data_Error;
                }
            }
            // A hero boost gift needs its unit chosen (SelectUnit above 0) before any row is sold.
            if (theme is ThemeHeroBoostGift boost && boost.SelectUnit <= 0)
            {
                return "Theme_Gift_NoSelected";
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
            // A row with a non-empty price is not free. A null price passes, because Price?.Length
            // > 0 is false for null.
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
            // Counts of 1 to 99 only. A ScorePrice of 0 or below means the theme sells no score.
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
            // The plain score check runs first, so a closed theme or a bad count answers before
            // the level cap is tested.
            string err = self.CheckBuyScore(role, theme, num);
            if (err != null)
            {
                return err;
            }
            ThemesConfig config = theme.GetConfig();
            // Levels held are ProgValue / ScoreUnit. With ScoreUnit 100, ProgValue 350 (3 levels)
            // and 30 rows, at most 27 more can be bought: num 28 gives 31 > 30 and the answer is
            // Activity_NoTimes.
            return theme.ProgValue / config.ScoreUnit + num > theme.GetConfigs().Count ? CodeDef.Activity_NoTimes : null;
        }

        /// <summary>
        /// Shared by both favor commands: the theme must be open, and index must be a position in
        /// the hero list of the theme's group.
        /// </summary>
        private static string CheckFavorIndex(Theme theme, int index)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            int[] heroes = ThemeHeroFavorConfigCategory.Instance.Get(theme.GetConfig().GroupId)?.HeroList;
            // A group row that is missing or has no hero list answers Data_Error for any index.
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
            // Here freeDraw is true once the free single draw is used up, so a single draw with it
            // false passes at once.
            if (num == 1 && !freeDraw)
            {
                return null;
            }
            int item = theme.GetConfig().GetItem();
            // The item passes only if the role holds enough for the whole batch; an item id of 0
            // or below skips this step.
            if (item > 0 && role.GetItemNum(item) >= num)
            {
                return null;
            }
            // Diamond draws must fit the allowances. Example: DailyDrawTimes 15, LeftDrawTimes 3,
            // VipDrawTimes 0 allow 5 + 3 = 8, so a 10-draw answers Activity_NoTimes. A daily count
            // above DailyDiamondDraws adds nothing, as it is floored at 0.
            if (num > Math.Max(0, DailyDiamondDraws - dailyDrawTimes) + leftDrawTimes + vipDrawTimes)
            {
                return CodeDef.Activity_NoTimes;
            }
            return role.CheckDiamond(num * DrawDiamond) ? null : CodeDef.NotEnough_Diamond;
        }

        public static string CheckHeroDraw(this ThemeComponent self, Role role, ThemeHeroDraw theme, int num)
        {
            // The null-safe reads only feed the arguments; a null theme still answers
            // Activity_Over from IsOpen inside CheckDrawCost.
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
            // This runs only after CheckDrawCost passed, so theme is not null here. Both the
            // wish's hero config and its prop pool must exist, because the draw code reads them
            // without checking.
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
            // The wish must name a hero config of this theme; whether its prop pool exists is
            // checked later by CheckWishDraw.
            return WishDrawHeroConfigCategory.Instance.GetConfig(theme.ID, wish) == null ? CodeDef.Data_Error : null;
        }

        public static string CheckGetWishDrawTimesReward(this ThemeComponent self, Role role, ThemeWishDraw theme, int times)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            // The order of answers is: closed theme, unknown row, count not reached (ProgValue3
            // below times), then already taken.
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
            // Answers Activity_NoTimes once ProgValue reaches CommonConfig.ThemeRankThumbTimes.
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
            // Unlike IsOpen, this rejects only a missing or expired theme.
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
            // share must be one of the share counts listed in the red-packet row cfgId; sending
            // also costs one unit of item cfgId.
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
            // Grabs are limited per day by the role's daily counter against
            // RedPacketComponentSystem.DailyGrabTimes.
            return role.Daily.RedPacketDailyTimes >= RedPacketComponentSystem.DailyGrabTimes ? CodeDef.Activity_NoTimes : null;
        }

        public static string CheckBossRelayBuy(this ThemeComponent self, Role role, BossRelayBattle theme, int num)
        {
            if (!IsOpen(theme))
            {
                return CodeDef.Activity_Over;
            }
            // BuyTimes plus the new purchases may not exceed CommonConfig.BossRelayBuyLimit; each
            // purchase costs 200 diamonds.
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
            // Example: 3 daily battles and 2 bought allow 5, so a ProgValue of 5 answers
            // Activity_NoTimes.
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
            // One of the theme's item per draw, so a 10-draw needs 10.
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
            // Only rows with a positive Weight can be drawn.
            var pool = new List<ThemeConfig>(theme.GetConfigs().Values).FindAll(c => c.Weight > 0);
            if (pool.Count == 0 || costIndex >= config.GetItems().Length)
            {
                return false;
            }
            // The whole cost, costNum × num, is charged once before any draw.
            role.CostItem(config.GetItems()[costIndex], costNum * num, config.Name);
            for (int i = 0; i < num; i++)
            {
                // Each draw picks a row by weight; with weights 1 and 3, the second row comes
                // about three times in four.
                role.GiveBonus(RandomX.I.Select(pool, c => c.Weight).GetBonusInfos(), config.Name);
                // The pairs are read two at a time. A trailing unpaired entry is skipped, and a
                // null array gives no extra items.
                for (int j = 0; extraItems != null && j + 1 < extraItems.Length; j += 2)
                {
                    role.GiveBonus(extraItems[j], extraItems[j + 1], config.Name);
                }
            }
            // Ranks with ProgValue3 + num, but ProgValue3 itself is not changed here.
            self.TryInsertRank(role, theme, theme.ProgValue3 + num);
            return true;
        }

        /// <summary>
        /// Plays of a mini game: the daily ones, and (stacking game) those bought.
        /// </summary>
        public static string CheckJumpMapGameStart(this ThemeComponent self, Role role, ThemeJumpMapGame theme, int level)
        {
            // Only a missing or expired theme is rejected, as with IsExpired elsewhere.
            if (theme == null || theme.IsExpired())
            {
                return CodeDef.Activity_Over;
            }
            if (level < 1 || level > 3)
            {
                return CodeDef.Data_Error;
            }
            // Only the stacking game adds bought plays; any other mini game has just
            // CommonConfig.MiniGameDailyTimes plays a day.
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
            // Step / 2 + 1 is the highest open level: Step 3 gives 2, so level 3 stays locked
            // until Step reaches 4.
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
            // Each extra play costs 50 diamonds, up to CommonConfig.MergeBigWatermelonBuyLimit in
            // total.
            return role.CheckDiamond(num * 50) ? null : CodeDef.NotEnough_Diamond;
        }

        /// <summary>
        /// Checks a prop request against the current run. The seed must be positive and equal to
        /// the theme's stored Seed, so a request from an older or unknown run answers
        /// Battle_NotMatch. Only prop types 1 and 2 exist.
        /// </summary>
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
            // The run must have a use of that prop left.
            return GetMergeBigWatermelonPropTimes(theme, type) <= 0 ? CodeDef.Activity_NoTimes : null;
        }

        public static string CheckMergeBigWatermelonPropBuy(this ThemeComponent self, Role role, ThemeMergeBigWatermelon theme, int type, long seed)
        {
            string err = CheckMergeBigWatermelonRun(theme, type, seed);
            if (err != null)
            {
                return err;
            }
            // Each prop type has its own purchase count in the run, capped by
            // GetMergeBigWatermelonPropBuyLimit; each purchase costs GetMergeBigWatermelonPropCost
            // diamonds.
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
            // Any other type answers 0, so it reads as having no uses left.
            return type == 1 ? theme.RunShakePropTimes : type == 2 ? theme.RunBuoyancyPropTimes : 0;
        }

        /// <summary>
        /// Any type other than 1 or 2 changes nothing.
        /// </summary>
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

        /// <summary>
        /// The run's purchases of a prop, read by the same type rule: 1 shake, 2 buoyancy, anything
        /// else 0.
        /// </summary>
        public static int GetMergeBigWatermelonPropBuyTimes(ThemeMergeBigWatermelon theme, int type)
        {
            return type == 1 ? theme.RunShakePropBuyTimes : type == 2 ? theme.RunBuoyancyPropBuyTimes : 0;
        }

        /// <summary>
        /// Any type other than 1 or 2 changes nothing.
        /// </summary>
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

/*
 * Server command handlers for theme events, written as ThemeComponent extension methods that take
 * the calling role and its request args. Each handler reads ids from args and fetches the role's
 * theme instance. It checks, in order, that the theme is open, that the config exists and that
 * costs can be paid, returning a ResponseUtil.CommonError code at the first failure. Only after
 * that does it spend items or diamonds, change ProgValue/ProgValue2/ProgValue3 counters and grant
 * bonuses. Battle commands store a generated seed on the Player with AddBattle. The matching jump
 * or settlement command must present that seed, or use the stored battle, before BattleHelper runs
 * the fight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.IO;
using MongoDB.Bson;
using ETModel;

namespace ETHotfix
{
    #region System
    public static partial class ThemeComponentSystem
    {
        #region 主题固有
        /// <summary>
        ///  阶级特惠-礼包
        /// </summary>
        public static async ETTask<DData> CMD_THEME_PERSENT_DRAW(this ThemeComponent self, Role role, DData args)
        {
            int id = args.QueryInt("id", 0);
            ThemePresent theme = role.GetTheme<ThemePresent>(id);
            string error = theme.CheckPresentDraw();
            if (error != null)
            {
                return ResponseUtil.CommonError(error);
            }
            // Draw numbers are 1-based: after two draws this is 3, which selects the cost config
            // and the MinDraw threshold.
            int drawNo = theme.GetDrawCount() + 1;
            // 抽取礼包
            var gameConfig = theme.GetConfig().GetCategory3<ThemeConfigCategory>();
            IThemePresentDrawConfig drawConfig = gameConfig.Get(drawNo) as IThemePresentDrawConfig;
            // Affordability is only checked here; the items are spent after a reward has been
            // chosen.
            if (!role.CheckCost(drawConfig.DrawItem, drawConfig.DrawNum))
                return ResponseUtil.CommonError("NotEnough_Item");
            List<IThemePresentConfig> reward = new List<IThemePresentConfig>();
            foreach (IThemePresentConfig presentConfig in theme.GetConfigs().Values)
            {
                // Eligible entries are those not yet won whose MinDraw is at or below this draw
                // number. With drawNo 3, entries needing 1, 2 or 3 draws qualify.
                if (!theme.IsBonused(presentConfig.No) && drawNo >= presentConfig.MinDraw)
                {
                    reward.Add(presentConfig);
                }
            }
            if (reward.Count <= 0)
            {
                return ResponseUtil.CommonError("Activity_AllBonused");
            }

            IThemePresentConfig config = RandomX.I.Select(reward, cfg => cfg.Weight);

            // A positive fixed bonus id chooses an exact group entry; otherwise the entry comes
            // from the picked config's Group.
            int selectId = theme.GetDrawBonus(config.No);
            ThemePresentGroupConfigCategory groupConfig = theme.GetConfig().GetCategory2<ThemePresentGroupConfigCategory>();
            ThemePresentGroupConfig rewardConfig = null;
            if (selectId > 0)
            {
                rewardConfig = groupConfig.Get(selectId);
            }
            else
            {
                rewardConfig = groupConfig.GetConfig(config.Group);
            }
            // The entry is marked won before paying out, so later draws never offer it again.
            theme.SetBonused(config.No, true);
            role.CostItem(drawConfig.DrawItem, drawConfig.DrawNum, theme.GetConfig().Name);
            role.GiveBonus(rewardConfig.ItemId, rewardConfig.Num, theme.GetConfig().Name, 1);
            var data = new DData();
            data.Set("no", config.No);
            data.Set("item", rewardConfig.ItemId);
            data.Set("num", rewardConfig.Num);
            return data;
        }
        
        /// <summary>
        /// 远野之塔开启
        /// </summary>
        public static async ETTask<DData> CMD_THEME_TOHNOTOWER_BATTLE(this ThemeComponent self, Role role, DData args)
        {
            var themeid = args.QueryInt("id", 0);
            var stage = args.QueryInt("no", 0);

            var theme = role.GetTheme<ThemeTohnoTower>(themeid);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");

            // ProgValue2 counts battle starts and is capped at 10. It is incremented on start,
            // before the battle is fought.
            if (theme.ProgValue2 >= 10)
                return ResponseUtil.CommonError("Theme_TohnoTower_NoBattleCount");

            var goalConfig = theme.GetConfig(stage);
            if (goalConfig == null)
                return ResponseUtil.CommonError("Data_Error");

            // 判断是否解锁
            if (!theme.CheckTohnoTowerUnlock(stage))
                return ResponseUtil.CommonError("Activity_Locked");

            theme.ProgValue2++;
            var seed = IdGenerater.GenerateId();
            // The seed is stored on the Player so the later jump command can match it.
            role.Player.AddBattle(BattleType.TohnoTower, seed, TeamType.Normal, true);
            return new DData("seed", seed);
        }

        /// <summary>
        /// 远野之塔T10跳关
        /// </summary>
        public static async ETTask<DData> CMD_THEME_TOHNOTOWER_BATTLE_JUPM(this ThemeComponent self, Role role,
            DData args)
        {
            var themeid = args.QueryInt("id", 0);
            var stage = args.QueryInt("no", 0);

            var theme = role.GetTheme<ThemeTohnoTower>(themeid);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");

            var goalConfig = theme.GetConfig(stage);
            if (goalConfig == null)
                return ResponseUtil.CommonError("Data_Error");

            // 判断是否解锁
            if (!theme.CheckTohnoTowerUnlock(stage))
                return ResponseUtil.CommonError("Activity_Locked");

            var seed = args.QueryLong("seed", 0);
            const BattleType battleType = BattleType.TohnoTower;
            // Only the seed from the last start is accepted. This command does not check or spend
            // the start count.
            if (seed != role.Player.GetBattleSeed(battleType))
                return ResponseUtil.CommonError("Battle_NotMatch");
            var response = new DData();
            // A non-null return is an error response. On success, StartJumpBattle has written its
            // results into response.
            var rspMsg = await BattleHelper.StartJumpBattle(battleType, role.Player, args, response);
            if (rspMsg != null)
                return rspMsg;
            return response;
        }
        /// <summary>
        /// 远野之塔扫荡
        /// </summary>
        public static async ETTask<DData> CMD_THEME_TOHNOTOWER_WIPE(this ThemeComponent self, Role role, DData args)
        {
            var themeid = args.QueryInt("id", 0);
            var stage = args.QueryInt("no", 0);

            ThemeTohnoTower theme = role.GetTheme<ThemeTohnoTower>(themeid);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");

            // 礼包配置
            var configs = theme.GetConfig().GetCategory2<ThemeConfigCategory>();
            ThemeConfig config = configs.GetConfig(stage);

            if (config == null)
                return ResponseUtil.CommonError("Data_Error");

            {
                var result = theme.CheckTohnoTowerSweep(stage);
                if (result != null)
                    return ResponseUtil.CommonError(result);
            }

            // ProgValue counts sweeps and indexes the cost table, so the first sweep costs
            // ThemeTohnoTowerCost[0] and each later sweep costs the next entry.
            var cost = CommonConfig.ThemeTohnoTowerCost[theme.ProgValue];
            if (!role.CheckDiamond(cost))
                return ResponseUtil.CommonError("NotEnough_Diamond");
            role.UseDiamond(cost, "远野之战");
            role.GiveBonus(config.GetBonusInfos(), theme.GetConfig().Name, 0);
            // The count rises only after payment and reward, so the next sweep reads the following
            // cost.
            theme.ProgValue++;
            role.AddThemeProg(CountKind.ThemeTohnoTower_Wipe);


            return await ResponseUtil.SuccessTask();
        }

        /// <summary>
        /// 发送红包
        /// </summary>
        public static async ETTask<DData> CMD_THEME_RED_PACKET_SEND(this ThemeComponent self, Role role, DData args)
        {
            ThemeRedPacket theme = role.GetTheme<ThemeRedPacket>(args.QueryInt("id", 0));

            // p1 is the packet config, p2 the value and p3 the share mode, all passed to
            // AddPacket.
            int configid = args.QueryInt("p1", 0);
            int value = args.QueryInt("p2", 0);
            int share = args.QueryInt("p3", 0);
            RedPacketConfig config = RedPacketConfigCategory.Instance.Get(configid);
            if (config == null)
                return ResponseUtil.CommonError("Data_Error");

            string error = self.CheckRedPacketSend(role, theme, configid, share);
            if (error != null)
                return ResponseUtil.CommonError(error);

            // One unit of the item whose id is the config's Id is consumed to send the packet.
            role.Cost(config.Id, 1, "发送红包");

            string key = RandomX.I.SelectItem(config.RandomKeys);
            // A random key from the config is parsed as an int. The returned unique id identifies
            // the packet for grabbing.
            string unique = RedPacketComponentSystem.AddPacket(SingleComponent<RedPacketComponent>.Instance, role.Guid, role.Name, App.DistId, theme.ID, config.Id, value, share, int.Parse(key), role.Legion?.Guid);

            if (role.Daily.RedPacketDailyHistory == null)
                role.Daily.RedPacketDailyHistory = new DData();
            // History is keyed by the current game time string, with the config id as the value.
            role.Daily.RedPacketDailyHistory.Set(DateMgr.Game.Now.ToString(), config.Id);
            role.Daily.RedPacketDailyHistory = role.Daily.RedPacketDailyHistory;

            DData data = new DData();
            // While the role has grabs left today, the sender grabs its own packet at once, with
            // open true for share modes 3, 4 and 5. Otherwise an empty DData is returned.
            if (role.Daily.RedPacketDailyTimes < RedPacketComponentSystem.DailyGrabTimes)
            {
                data = await RedPacketComponentSystem.TryRewardRedPacket(SingleComponent<RedPacketComponent>.Instance, role, unique, share == 4 || share == 5 || share == 3, false);
            }
            return data;
        }

        /// <summary>
        /// 领取红包
        /// </summary>
        public static async ETTask<DData> CMD_THEME_RED_PACKET_REWARD(this ThemeComponent self, Role role, DData args)
        {
            ThemeRedPacket theme = role.GetTheme<ThemeRedPacket>(args.QueryInt("id", 0));
            string unique = args.QueryString("p1");
            bool open = args.QueryBoolean("p2");

            string error = self.CheckRedPacketReward(role, theme);
            if (error != null)
                return ResponseUtil.CommonError(error);

            // Unlike the sender's self-grab, this passes true as the last argument and takes open
            // from the client's p2.
            return await RedPacketComponentSystem.TryRewardRedPacket(SingleComponent<RedPacketComponent>.Instance, role, unique, open, true);
        }

        #endregion

        #region 世界BOSS








        /// <summary>
        /// BOSS之力-开始演武
        /// </summary>
        public static async ETTask<DData> CMD_BOSS_RISE_PLAY(this ThemeComponent self, Role role, DData args)
        {
            int themeId = args.QueryInt("id", 0);
            var handler = self.GetRankHandler(themeId);
            if (handler == null)
                return ResponseUtil.CommonError("Data_Error");
            var theme = role.GetTheme<BossRiseBattle>(themeId);
            if (theme == null ||  !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            if (!handler.CheckRule())
                return ResponseUtil.CommonError("Activity_Over");
            
            long seed = IdGenerater.GenerateId();
            DData response = new DData("seed", seed);
            role.Player.AddBattle(BattleType.BossRise, seed, TeamType.BossActivity);
            // The burden bitmask is saved on the theme so settlement can rebuild the battle args
            // and score.
            theme.ProgValue3 = args.QueryInt("burdensBit", 0);
            var stageData = theme.GetBossRiseBattleData(handler.Stage);
            // Level and boss for the handler's current stage are written into args before the
            // battle starts.
            args.SetInt("level", stageData.level);
            args.SetInt("boss", stageData.boss);
            var rspMsg = await BattleHelper.StartJumpBattle(BattleType.BossRise, role.Player, args, response);
            if (rspMsg != null)
                return rspMsg;
            return response;
        }
        

        /// <summary>
        /// 平衡杯-平衡赛（结算）
        /// </summary>
        public static async ETTask<DData> CMD_BOSS_RISE_BALANCE_GAME(this ThemeComponent self, Role role, DData args)
        {
            int themeId = args.QueryInt("id", 0);
            var handler = self.GetRankHandler(themeId);
            if (handler == null)
                return ResponseUtil.CommonError("Data_Error");
            var theme = role.GetTheme<BossRiseBattle>(themeId);
            if (theme == null ||  !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            if (!handler.CheckRule())
                return ResponseUtil.CommonError("Activity_Over");

            bool isJump = args.QueryBoolean("isJump", false);
            // A jump settlement reuses the stored battle record; otherwise the battle is
            // re-queried from args rebuilt from the theme.
            DData battleReport = isJump ? role.Player.GetBattleDb(BattleType.BossRise) : null;
            if (battleReport == null)
            {
                var stageData = theme.GetBossRiseBattleData(handler.Stage);
                args.SetInt("level", stageData.level);
                args.SetInt("boss", stageData.boss);
                args.SetInt("burdensBit", theme.ProgValue3);
                battleReport = await BattleHelper.QueryBattle(BattleType.BossRise, role.Player, args, BattleCheckKind.Default);
                if (!ErrType.IsSuccess(battleReport))
                    return battleReport;
            }

            long damage = battleReport.QueryLong("checkDamage", 0);
            // The battle record is removed once damage has been read, so settling again needs a
            // new start.
            role.Player.RemoveBattle(BattleType.BossRise);
            float burdenScore = 0;
            // Sums the Score of every burden whose id bit is set in ProgValue3. Config ids are
            // read as 1 to Count.
            for (int id = 0; id < BossRiseBattleBurdenConfigCategory.Instance.Values.Count; id++)
            {
                var config = BossRiseBattleBurdenConfigCategory.Instance.Get(id + 1);
                if (BitsHelper.CheckBit(theme.ProgValue3, config.Id))
                    burdenScore += config.Score;
            }
            // For example, damage 1,000,000 with burden score 0.5 gives 1,500,000 / 200000 = 7.
            int score = (int) (damage * (1 + burdenScore) / 200000);
            if (score > theme.ProgValue)
                theme.ProgValue = score;

            bool isHigh = false;
            // Only a score above ProgValue2 counts as a new high and is sent to the rank.
            if (score > theme.ProgValue2)
            {
                isHigh = true;
                theme.ProgValue2 = score;
                await TryInsertRankAsync(self, role, theme, score, handler.RankDate);
            }

            var response = new DData();
            var team = role.Player.GetBattleTeam(BattleType.BossRise);
            if (team != null && Define.CheckTeam)
            {
                response.Set("team", team);
                response.Set("sver", BattleMgr.FVersion);
            }
            // 统计数据
            var themesConfig = theme.GetConfig();
            if (themesConfig != null)
            {
                switch (themesConfig.ThemeId)
                {
                    case ThemeSets.BossRiseDragonSt:
                        role.AddThemeProg(CountKind.BossRiseDragonSt);
                        break;
                    case ThemeSets.BossBalanceCup:
                        role.AddThemeProg(CountKind.BossBalanceCup);
                        break;
                }
            }
            

            response.Set("p1", score);
            response.Set("p2", damage);
            response.Set("p3", isHigh);
            return response;
        }



        #endregion

        #region 链式礼包

        /// <summary>
        /// 选择组合
        /// </summary>
        public static async ETTask<DData> CMD_CHAIN_GROUP_SELECT(this ThemeComponent self, Role role, DData args)
        {
            var themeid = args.QueryInt("id", 0);
            var group = args.QueryInt("g", 0);

            ThemeChainGift theme = role.GetTheme<ThemeChainGift>(themeid);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            if (!theme.IsGroupMutex())
                return ResponseUtil.CommonError("Data_Error");
            if (theme.SelectGroup > 0)
                return ResponseUtil.CommonError("Theme_Gift_GroupSelected");
            // A group can be chosen only once, must be positive and must appear in the theme's
            // configs.
            if (group <= 0 || !theme.GetConfigs().Values.Any(c => c.Group == group))
                return ResponseUtil.CommonError("Data_Error");
            theme.SelectGroup = group;
            return ResponseUtil.Success;
        }
        #endregion

        #region 英雄助力礼包

        public static async ETTask<DData> CMD_HERO_BOOST_SELECT(this ThemeComponent self, Role role, DData args)
        {
            var themeid = args.QueryInt("id", 0);
            var unit = args.QueryInt("unit", 0);
            ThemeHeroBoostGift theme = role.GetTheme<ThemeHeroBoostGift>(themeid);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            // Unlike the chain-gift group, the unit can be changed on every call as long as the
            // pair exists.
            if (!HeroBoostGiftUnitConfigCategory.Instance.Exists(themeid, unit))
                return ResponseUtil.CommonError("Data_Error");
            theme.SelectUnit = unit;
            return ResponseUtil.Success;
        }
        #endregion

        #region 红包雨
        static public async ETTask<DData> CMD_REDPACKETRAIN_REWARD(this ThemeComponent self, Role role, DData args)
        {
            int themeid = args.QueryInt("id",0);
            RedPacketRain theme = role.GetTheme<RedPacketRain>(themeid);
            if(theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            // ProgValue acts as a one-time flag and is set before rewards are granted, so a second
            // call is rejected.
            if(theme.ProgValue >= 1)
                return ResponseUtil.CommonError("Activity_Over");
            int type = args.QueryInt("t", 0);
            var pool = RedPacketRainConfigCategory.Instance.GetConfigs(type);
            if(pool == null || pool.Count == 0)
                return ResponseUtil.CommonError("Data_Error");
            theme.ProgValue+=1;
            int num = args.QueryInt("n",0);
            // The count is clamped to between 0 and 8; a request for 12 yields 8 draws.
            if(num > 8)
                num = 8;
            if(num < 0)
                num = 0;
            int[] result = new int[num];
            for(int i=0; i < num; i++)
            {
                // A weighted pick returns an index into pool. A null entry leaves 0 in result and
                // grants nothing.
                int ind = RandomX.I.Select(RedPacketRainConfigCategory.Instance.GetWeight(type));
                RedPacketRainConfig config = pool[ind];
                if(config != null)
                {
                    result[i] = config.Id;
                    role.GiveBonus(config.GetFirstBonus(), "红包雨", 1);
                }
            }
            return new DData("result", result);
        }
        #endregion

        #region 自定义礼包
        /// <summary>
        /// 设置英雄
        /// </summary>
        static public async ETTask<DData> CMD_CUSTOMGIFT_SET(this ThemeComponent self, Role role, DData args)
        {
            ThemeCustomGift theme = role.GetTheme<ThemeCustomGift>(args.QueryInt("id", 0));
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            int giftNo = args.QueryInt("no", 0);
            ThemeConfig config = theme.GetConfig(giftNo);
            if (config == null)
                return ResponseUtil.CommonError("Activity_Over");
            if (theme.IsSellout(giftNo))
                return ResponseUtil.CommonError("Activity_Purchased");
            if (config.Custom == null || config.Custom.Length <= 0)
                return ResponseUtil.CommonError("GiftPack_NotCustom");
            // list is a flat sequence of pairs, so an odd length is rejected.
            List<int> list = args.QueryIntList("list");
            if (list != null && list.Count % 2 != 0)
                return ResponseUtil.CommonError("Data_Error");
            // Mutex chain gifts require a group to be chosen with CMD_CHAIN_GROUP_SELECT first.
            if (theme is ThemeChainGift chain && chain.SelectGroup <= 0 && chain.IsGroupMutex())
                return ResponseUtil.CommonError("Theme_Gift_NoSelected");
                            
            string error = theme.CheckSetCustom(giftNo, list, role.Player);
            if (error != null)
                return ResponseUtil.CommonError(error);
            
            // Pairs are applied in order: [a, b, c, d] becomes SetCustom(no, a, b) and then
            // SetCustom(no, c, d).
            for (int i = 0; i < list.Count; i += 2)
            {
                theme.SetCustom(giftNo, list[i], list[i + 1]);
            }
            return ResponseUtil.Success;
        }
        #endregion

        #region 春节兑换
        /// <summary>
        /// 兑换奖励
        /// </summary>
        public static async ETTask<DData> CMD_SPRING_EXCHANGE(this ThemeComponent self, Role role, DData args)
        {
            int themeId = args.QueryInt("id", 0);
            SpringExchange theme = role.GetTheme<SpringExchange>(themeId);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            // Only config No 1 is exchangeable, and only once.
            ThemeConfig config = theme.GetConfig(1);
            if (config == null)
                return ResponseUtil.CommonError("Activity_Over");
            if (theme.IsBonused(config.No))
                return ResponseUtil.CommonError("Activity_Bonused");
            SpringExchangeConfig exchangeConfig = theme.GetConfig(1) as SpringExchangeConfig;
            if ((exchangeConfig.CostItems?.Length ?? 0) <= 0)
                return ResponseUtil.CommonError("Activity_Over");

            bool enough = true;
            // Every cost is checked before any is spent, so a shortfall never leaves a partial
            // deduction. CostNums is read in parallel with CostItems.
            for (int i = 0, count = exchangeConfig.CostItems.Length; i < count; i++)
            {
                if (role.GetItemNum(exchangeConfig.CostItems[i]) < exchangeConfig.CostNums[i])
                {
                    enough = false;
                    break;
                }
            }
            if (!enough)
                return ResponseUtil.CommonError("NotEnough_Item");

            for (int i = 0, count = exchangeConfig.CostItems.Length; i < count; i++)
            {
                role.CostItem(exchangeConfig.CostItems[i], exchangeConfig.CostNums[i], config.Name);
            }
            theme.SetBonused(exchangeConfig.No, true);
            role.GiveBonus(exchangeConfig.GetBonusInfos(), config.Name, 0);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 购买兑换道具
        /// </summary>
        public static async ETTask<DData> CMD_SPRING_EXCHANGE_BUY(this ThemeComponent self, Role role, DData args)
        {
            int themeId = args.QueryInt("id", 0);
            SpringExchange theme = role.GetTheme<SpringExchange>(themeId);
            if (theme == null || !theme.IsOpening())
                return ResponseUtil.CommonError("Activity_Over");
            // Buying opens only 1036800 after StartTime.
            if (DateMgr.Game.Now < theme.StartTime + 1036800L)
                return ResponseUtil.CommonError("Hero_Bonus_Time");
            int itemId = args.QueryInt("item", 0);
            if (itemId <= 0)
                return ResponseUtil.CommonError("Data_Error");
            SpringExchangeConfig config = theme.GetConfig(1) as SpringExchangeConfig;
            if ((config.CostItems?.Length ?? 0) <= 0)
                return ResponseUtil.CommonError("Activity_Over");
            // Only one of the exchange's cost items can be bought, and only while the role holds
            // none of it.
            if (!ListHelper.Contains(config.CostItems, itemId))
                return ResponseUtil.CommonError("Item_NoExist");
            if (role.Player.GetItemNum(itemId) > 0)
                return ResponseUtil.CommonError("Activity_Shopout");
            // Each purchase is one item for a fixed 500 diamonds.
            if (!role.CheckCost(Role.Diamond, 500))
                return ResponseUtil.CommonError("NotEnough_Diamond");
            role.UseDiamond(500, theme.GetConfig().Name);
            role.GiveBonus(itemId, 1, theme.GetConfig().Name, 0);
            return ResponseUtil.Success;
        }
        #endregion

        #region 万圣节占卜

        public static async ETTask<DData> CMD_HALLOWEEN_DIVINATION(this ThemeComponent self, Role role, DData args)
        {
            int themeId = args.QueryInt("id", 0);
            var theme = role.GetTheme(themeId);
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError("Activity_Over");
            // The current ProgValue is copied into ProgValue2 and used as the bonus id to check
            // and grant.
            theme.ProgValue2 = theme.ProgValue;
            int bonusId = theme.ProgValue2;
            var error = self.CheckBonus(role, themeId, bonusId);
            if (error != null)
                return ResponseUtil.CommonError(error);
            var handler = self.GetHandler(themeId);
            error = handler.DoBonus(role, bonusId);
            if (error != null)
                return ResponseUtil.CommonError(error);
            return new DData("bonus", role.ExportBonus());
        }
        #endregion

        #region 万圣节抽取
        public static async ETTask<DData> CMD_HALLOWEEN_DRAW(this ThemeComponent self, Role role, DData args)
        {
            int themeId = args.QueryInt("id", 0);
            var theme = role.GetTheme<HalloweenDraw>(themeId);
            int num = args.QueryInt("num", 0);
            string error = self.CheckHalloweenDraw(role, theme, num);
            if (error != null)
                return ResponseUtil.CommonError(error);
            bool result = await self.DoDraw(role, theme, num, CommonConfig.HalloweenDrawExtraItems, 0, 1);
            if(!result)
                return ResponseUtil.CommonError("Data_Error");
            // ProgValue3 accumulates the total number of draws.
            theme.ProgValue3 += num;
            role.AddDailyRecord(CountKind.HalloweenDraw, num);
            // The response pairs the rank entries around the role with the bonuses just granted.
            var list = await Api.Rank.QueryAroundAsync(theme.GetConfig().RankType, theme.ID, role.Guid, 2, 1, theme.StartTime);
            return new DData() { { "list", list }, { "bonus", role.ExportBonus() } };
        }
        #endregion

        #region 万圣节查阅分数段排名
        public static async ETTask<DData> CMD_HALLOWEEN_DRAW_RANK(this ThemeComponent self, Role role, DData args)
        {
            return ResponseUtil.CommonError("Data_Error");
        }
        #endregion

        #region 世界BOSS - 乱战

        public static async ETTask<DData> CMD_THEME_BOSS_RELAY_BUY(this ThemeComponent self, Role role, DData args)
        {
            BossRelayBattle theme = role.GetTheme<BossRelayBattle>(args.QueryInt("id", 0));
            int num = args.QueryInt("num", 0);
            string error = self.CheckBossRelayBuy(role, theme, num);
            if (error != null)
                return ResponseUtil.CommonError(error);
            error = self.CheckJoinTime(theme.ID);
            if (error != null)
                return ResponseUtil.CommonError(error);
            var config = theme.GetConfig();
            // Diamonds cost 200 per purchase, so num 3 spends 600.
            role.UseDiamond(num * 200, config.Name);
            theme.BuyTimes += num;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Returns null when joining is allowed, Data_Error when there is no rank handler, and
        /// Activity_OutTime when the handler's rule fails.
        /// </summary>
        static string CheckJoinTime(this ThemeComponent self, int themeId)
        {
            var handler = self.GetRankHandler(themeId);
            if (handler == null)
                return "Data_Error";
            if (!handler.CheckRule())
                return "Activity_OutTime";
            return null;
        }

        public static async ETTask<DData> CMD_THEME_BOSS_RELAY_START(this ThemeComponent self, Role role, DData args)
        {
            var theme = role.GetTheme<BossRelayBattle>(args.QueryInt("id", 0));
            string error = self.CheckBossRelayBattle(role, theme);
            if (error != null)
                return ResponseUtil.CommonError(error);
            error = self.CheckJoinTime(theme.ID);
            if (error != null)
                return ResponseUtil.CommonError(error);

            long seed = IdGenerater.GenerateId();
            const BattleType battleType = BattleType.BossRelay;
            var teamConfigs = RoleTeamConfigCategory.Instance.GetConfigsByTheme(theme.ID);
            // Every team tied to the theme must hold at least one hero before any battle record is
            // created.
            foreach(var teamConfig in teamConfigs)
            {
                var cache = role.GetTeam(teamConfig.Id);
                if (cache == null || cache.GetHeroCount() <= 0)
                    return ResponseUtil.CommonError("Team_Cant_Empty");
            }

            for(var i = 0; i <teamConfigs.Count; i++)
            {
                var teamConfig = teamConfigs[i];
                // The first team registers the battle with the seed; each further team is added to
                // the same battle on the player camp.
                if (i == 0)
                {
                    role.Player.AddBattle(battleType, seed, teamConfig.TeamType);
                }
                else
                {
                    role.Player.AddBattleTeam(battleType, BattleCamp.Player, teamConfig.TeamType);
                }
            }
            return new DData() { { "seed", seed } };
        }

        public static async ETTask<DData> CMD_THEME_BOSS_RELAY_JUMP(this ThemeComponent self, Role role, DData args)
        {
            const BattleType battleType = BattleType.BossRelay;
            // This command reads the theme id from "theme", not "id". The time error is returned
            // through the Player with the battle type.
            var error = self.CheckJoinTime(args.QueryInt("theme", 0));
            if (error != null)
                return role.Player.CommonError(battleType, error);
            long seed = args.QueryLong("seed", 0);
            if (seed != role.Player.GetBattleSeed(battleType))
                return ResponseUtil.CommonError("Battle_NotMatch");
            var response = new DData();
            var rspMsg = await BattleHelper.StartJumpBattle(battleType, role.Player, args, response);
            if (rspMsg != null)
                return rspMsg;
            var theme = role.GetTheme<BossRelayBattle>(args.QueryInt("theme", 0));
            // ProgValue counts completed jumps and rises only after a successful battle.
            theme.ProgValue++;
            int damage = (int)response.QueryLong("checkDamage");
            // Only damage above the best so far in ProgValue2 is kept and inserted into the rank.
            // The handler exists because CheckJoinTime passed for the same id.
            if (damage > theme.ProgValue2)
            {
                theme.ProgValue2 = damage;
                await TryInsertRankAsync(self, role, theme, damage, self.GetRankHandler(theme.ID).RankDate);
            }
            return response;
        }
        #endregion
    }
    #endregion
}

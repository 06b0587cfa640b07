using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public partial class ReplCommandProvider : AReplCommandProvider
    {
        /// <summary>
        /// Prints one line per guid in arr: either the legion's member guids joined by commas, or a
        /// not-found message. An empty arr prints nothing. A legion with no members prints an empty
        /// list after the label.
        /// </summary>
        public void DebugLegionMember(ExecutionContext context, string[] arr)
        {
            AssertG();
            foreach (var legionGuid in arr)
            {
                var legion = LegionSystem.GetLegion(SingleComponent<LegionComponent>.Instance, legionGuid);
                // A new list is made for each legion, so member guids never carry over from one
                // legion's output line into the next.
                List<string> members = new List<string>();
                if (legion != null)
                {
                    foreach (LegionMember member in legion.Members.Values)
                    {
                        members.Add(member.Guid);
                    }
                    context.Print($"军团ID:{legion.Guid}   成员列表:{string.Join(",", members)}");
                }
                else
                {
                    context.Print($"军团不存在，guid:{legionGuid}");
                }
            }
        }

        /// <summary>
        /// Unlike the ETTask-returning commands around it, this returns ETVoid, so callers start it
        /// without awaiting it.
        /// </summary>
        public async ETVoid SendPushNotification(ExecutionContext context, string guid, string title, string content)
        {
            await RUN(context, guid, r =>
            {
                PushNotificationToRole(context, r, title, content);
            }, nameof(SendPushNotification));
        }

        public async ETTask GMDestinyArenaCupSeasonBegin(ExecutionContext context)
        {
            // When the component is missing, the command prints a message and stops before the
            // system method is called.
            if (SingleComponent<ZoneDestinyArenaCupComponent>.Instance == null)
            {
                context.Print($"铁域模拟战组件不存在");
                return;
            }
            string result = await ZoneDestinyArenaCupComponentSystem.GMDestinyArenaCupSeasonBegin(SingleComponent<ZoneDestinyArenaCupComponent>.Instance);
            context.Print(result);
        }

        public async ETTask GMDestinyArenaTimerRepair(ExecutionContext context)
        {
            if (SingleComponent<ZoneDestinyArenaComponent>.Instance == null)
            {
                context.Print($"铁域争锋组件不存在");
                return;
            }
            string result = await ZoneDestinyArenaComponentSystem.GMDestinyArenaTimerRepair(SingleComponent<ZoneDestinyArenaComponent>.Instance);
            context.Print(result);
        }

        public async ETTask TakeOffEngramForgeTeam(ExecutionContext context, string guid, int teamId)
        {
            // A team id of zero or below is rejected here, before RUN is reached, so no role is
            // touched.
            if (teamId <= 0)
            {
                context.Print($"队伍ID无效：{teamId}");
                return;
            }
            await RUN(context, guid, r =>
            {
                UnloadEngramTeam(context, r, teamId);
            }, nameof(TakeOffEngramForgeTeam));
        }

        /// <summary>
        /// With a config entry, the team type comes from TeamConfig. Without one, the id is cast
        /// straight to the enum. For example, an id of 3 with no config gives (TeamType)3.
        /// </summary>
        private static TeamType ConvertToEngramForgeTeamType(int teamId)
        {
            var teamConfig = RoleTeamConfigCategory.Instance.GetConfig(teamId);
            return teamConfig == null ? (TeamType)teamId : TeamConfig.GetTeamType(teamId);
        }

        /// <summary>
        /// Gathers this server's dist id, the season start time (both raw and as yyyyMMddHHmmss),
        /// the zone server config chosen for that start time, the main dist id, the linked service
        /// id and the zone's last days, and prints them all on one line.
        /// </summary>
        public void GMLogGodFallService(ExecutionContext context)
        {
            AssertG();
            var distId = App.DistId;
            var startTime = AreaGodFallConfig.GetSeasonStartTime();
            var startTimeFormatted = DateMgr.Game.GetTimeDesc(startTime, "yyyyMMddHHmmss");
            CrossServerConfig config = App.GameServerConfig.GetZoneServer(startTime);
            int appId = config.AppId;
            // When the config has no MainDistConfig, 0 is used as the main dist id and passed on
            // to GetService.
            int mainDistId = config.MainDistConfig?.DistId ?? 0;
            int service = AreaGodFallConfig.GetService(distId, mainDistId, GameWorld.I);
            int lastDays = GameWorld.I.Zone.GetZoneLastDays(startTime);
            var message = $"服务器ID:{distId}，神陨链接大区ID:{service}，跨服ID:{appId}，神陨赛季开始时间:{startTimeFormatted}/{startTime}，首服ID:{mainDistId}，神陨开始时尾服开启天数:{lastDays}";
            context.Print(message);
        }

        /// <summary>
        /// Returns with no message when the play-service component is missing, unlike the similar
        /// commands above.
        /// </summary>
        public async ETTask GMRemoveGodFallMember(ExecutionContext context, string guid)
        {
            if (SingleComponent<AreaPlayServiceComponent>.Instance == null)
            {
                return;
            }

            // Every registered proxy is visited and each RemoveMember call is awaited in turn, so
            // a member present in several god-fall proxies is removed from each of them.
            foreach (IPlayServiceProxy proxy in SingleComponent<AreaPlayServiceComponent>.Instance.Proxies.Values)
            {
                // The as cast gives null for proxies of any other type, and the null check skips
                // them.
                var godFallProxy = proxy as AreaGodFallServiceProxy;
                if (godFallProxy != null)
                {
                    string result = await godFallProxy.RemoveMember(guid);
                    if (!string.IsNullOrEmpty(result))
                    {
                        context.Print(result);
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the component is unloaded, the rank and both Redis hashes are
        /// deleted, and only then is Init run, so Init starts from emptied storage.
        /// </summary>
        public async ETTask ResetLadder(ExecutionContext context)
        {
            await LadderComponentSystem.Unload(LadderComponent.Instance);
            await Api.Rank.DropAsync(LadderComponent.RankType, 0L);
            await Redis.COMMON.RemoveKeyAsync(LadderComponent.Instance.HASH_KEY);
            await Redis.COMMON.RemoveKeyAsync(LadderComponent.Instance.TEAM_HASH_KEY);
            await LadderComponentSystem.Init(LadderComponent.Instance);
            // The team hash is read back after Init and written to the error log, which puts the
            // post-reset contents in the logs.
            DData result = await Redis.COMMON.LoadDDataAsync(LadderComponent.Instance.TEAM_HASH_KEY);
            Log.Error(result.ToString());
            context.Print("重置竞技场成功");
        }

        public async ETTask FixRoleDroneLevel(ExecutionContext context, string guid)
        {
            await RUN(context, guid, r =>
            {
                ResetDroneLevels(context, r);
            }, nameof(FixRoleDroneLevel));
        }

        /// <summary>
        /// Three checks run in order before any role work: the amount must be positive, the item
        /// must be a piece whose child type is equipment, and the equipment id mapped from that
        /// piece must be configured as an Equip. Each failure prints a message and returns.
        /// </summary>
        public async ETTask FixEquipChip(ExecutionContext context, string guid, int chipId, int amount)
        {
            if (amount <= 0)
            {
                context.Print($"扣除{guid}的装备碎片{chipId}时，输入数量不正确：{amount}");
                return;
            }
            ItemConfig itemConfig = ItemConfigCategory.Instance.Get(chipId);
            if (itemConfig == null || itemConfig.ItemType != ItemType.Piece || itemConfig.ChildType != (int)PieceType.Equip)
            {
                context.Print($"道具{chipId}不是装备碎片");
                return;
            }
            // GetPieceItemId maps the chip to the equipment it belongs to. This id is validated
            // below and then handed on to DeductEquipChips.
            int equipId = ItemHelper.GetPieceItemId(chipId);
            if (ItemConfigCategory.Instance.GetItemType(equipId) != ItemType.Equip)
            {
                context.Print($"装备碎片{chipId}对应的装备{equipId}不存在");
                return;
            }
            await RUN(context, guid, r =>
            {
                DeductEquipChips(context, r, chipId, equipId, amount);
            }, nameof(FixEquipChip));
        }

        public async ETTask<string> GetRoleAnalysisFile(string role, int dist = 0, bool includeOrders = false)
        {
            // Wraps a single-role export with a fresh request id. Guid format "N" gives 32 hex
            // digits with no hyphens. One worker is used.
            return await this.GetRoleAnalysisFiles(new string[] { role }, Guid.NewGuid().ToString("N"), dist, includeOrders, 1);
        }

        /// <summary>
        /// The DData arguments alternate key and value. The same requestId is what the status,
        /// cancel and resume calls below use to refer to this export. The raw string response is
        /// returned unchanged.
        /// </summary>
        public async ETTask<string> GetRoleAnalysisFiles(string[] roles, string requestId, int dist = 0, bool includeOrders = false, int workers = 2)
        {
            this.AssertM();
            return await WebAdminApi.Invoke("StartRoleAnalysisExport", new DData("roles", roles, "requestId", requestId, "dist", dist, "includeOrders", includeOrders, "workers", workers));
        }

        /// <summary>
        /// This method and the next four are thin forwarders: each checks AssertM and then invokes
        /// the web-admin action of the same name with its arguments.
        /// </summary>
        public async ETTask<string> GetRoleAnalysisExportStatus(string requestId)
        {
            this.AssertM();
            return await WebAdminApi.Invoke("GetRoleAnalysisExportStatus", new DData("requestId", requestId));
        }

        public async ETTask<string> CancelRoleAnalysisExport(string requestId)
        {
            this.AssertM();
            return await WebAdminApi.Invoke("CancelRoleAnalysisExport", new DData("requestId", requestId));
        }

        public async ETTask<string> ResumeRoleAnalysisExport(string requestId)
        {
            this.AssertM();
            return await WebAdminApi.Invoke("ResumeRoleAnalysisExport", new DData("requestId", requestId));
        }

        public async ETTask<string> GetRoleAnalysisCapabilities()
        {
            this.AssertM();
            return await WebAdminApi.Invoke("GetRoleAnalysisCapabilities", new DData());
        }

        /// <summary>
        /// The defaults are passed through as they stand: empty beforeId and upperId, a limit of
        /// 200, and events off.
        /// </summary>
        public async ETTask<string> GetRoleAnalysisOrderPage(string role, string beforeId = "", string upperId = "", int limit = 200, bool events = false)
        {
            this.AssertM();
            return await WebAdminApi.Invoke("GetRoleAnalysisOrderPage", new DData("role", role, "beforeId", beforeId, "upperId", upperId, "limit", limit, "events", events));
        }

        public async ETTask<string> GetRoleAnalysisRankTop(int type, int dist, int subType = 0, int count = 200, long rankDate = 0)
        {
            this.AssertM();
            return await WebAdminApi.Invoke("GetRoleAnalysisRankTop", new DData("type", type, "dist", dist, "subType", subType, "count", count, "rankDate", rankDate));
        }

        /// <summary>
        /// Forwards to InternalUpdateRoleAccount, which takes its arguments in a different order
        /// with the context last.
        /// </summary>
        internal ETTask Transfer(ExecutionContext context, Role role, string newAccount)
        {
            return InternalUpdateRoleAccount(role, newAccount, context);
        }

        /// <summary>
        /// Level 0 is rejected as well as negative levels. The old level is read before it is
        /// overwritten so the log line can show old -&gt; new.
        /// </summary>
        internal static async ETTask DoFixLevel(ExecutionContext context, Role role, int level)
        {
            if (level <= 0)
            {
                context.Print($"[{App.Name}-{role.Name}-{role.Guid}] 等级不能小于0 {level}");
                return;
            }
            int oldLevel = role.Figure.Level;
            role.Figure.Level = level;
            // Castle exp is set to zero together with the level. RefreshNextExp(-1) and the Castle
            // extra message then follow from the new values.
            role.Castle.Exp = 0;
            role.Player.RefreshNextExp(-1);
            role.AddExtraMessage((int)ExtraMessageType.Castle, role.Castle.IID);
            context.Print($"[{App.Name}-{role.Name}-{role.Guid}] 登记修改 {oldLevel} -> {level}");
        }

        /// <summary>
        /// Forwards with the argument order reversed: args first, failure second.
        /// </summary>
        internal ETTask SendMail(DData failure, DData args)
        {
            return InternalSendMailRoleAttach(args, failure);
        }

        /// <summary>
        /// GetSaveRoleFile forwards to CheckRoleFile, and GetSaveRoleFileByName below forwards to
        /// InternalCheckRoleState. Both move failure to the end of the argument list.
        /// </summary>
        private ETTask GetSaveRoleFile(ExecutionContext context, DData failure, string role, int dist)
        {
            return CheckRoleFile(context, role, dist, failure);
        }

        private ETTask GetSaveRoleFileByName(ExecutionContext context, DData failure, string role, int dist)
        {
            return InternalCheckRoleState(context, role, dist, failure);
        }

        /// <summary>
        /// The previous flag is read before the flag is set, so the log shows whether the tutorial
        /// was already finished. The flag is set to true either way.
        /// </summary>
        internal static void SkipTutorial(ExecutionContext context, Role role, string tutorialId, int tutorialKey)
        {
            var tutorialFinished = role.Profile.GetTutorialFinish(tutorialKey);
            role.Profile.SetTutorialFinish(tutorialKey, true);
            context.Print($"{App.Name}-{role.Name}-{role.Guid} skip tutorial success: {tutorialId}({tutorialKey}), wasFinished:{tutorialFinished}");
        }

        /// <summary>
        /// Forwards with the prefix moved first and num moved last.
        /// </summary>
        internal static ETTask CreateSuperAccount(HashSet<string> accounts, HashSet<string> roles, int num, string prefix)
        {
            return RegisterTestAccounts(prefix, accounts, roles, num);
        }

        internal static async ETTask DoCheckTutorialRoleExist(HashSet<string> accounts, HashSet<string> roles, string account)
        {
        }

        /// <summary>
        /// Works only when the role holds the item. The amount is capped at what the role holds,
        /// and price × amount of the currency is refunded. For example, holding 3 with amount 5 and
        /// price 10 costs 3 and refunds 30.
        /// </summary>
        internal static void FixCostItem(ExecutionContext context, Role role, int classId, int amount, int currency, int price)
        {

            int currNum = role.GetItemNum(classId);
            if (currNum > 0)
            {
                // Math.Min keeps a negative amount negative, and the check below then skips both
                // the cost and the refund.
                amount = Math.Min(amount, currNum);
                if (amount > 0)
                {
                    role.CostItem(classId, amount, CurrencySource.GM.ToString());
                    context.Print($"{App.Name}-{role.Name}-{role.Guid}扣除{amount}个{classId}道具");
                    int refund = price * amount;
                    // A price of zero or less gives no refund, so only the deduction is logged.
                    if (refund > 0)
                    {
                        role.GiveBonus(currency, refund, CurrencySource.GM.ToString());
                        context.Print($"{App.Name}-{role.Name}-{role.Guid}返还{refund}个{currency}道具");
                    }
                }
            }
            else
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid}不存在指定的道具: {classId}");
            }
        }

        internal static void FixBonusItem(ExecutionContext context, Role role, int classId, int amount, int magicType)
        {

            // Grants the item unconditionally, passing magicType through to GiveBonus.
            role.GiveBonus(classId, amount, CurrencySource.GM.ToString(), magicType);
            context.Print($"{App.Name}-{role.Name}-{role.Guid}补偿{amount}个{classId}道具");
        }

        internal static void FixCostBag(ExecutionContext context, Role role, int classId, int amount, bool checkNum)
        {
            // With checkNum set, the first error string from CheckCostX aborts the command.
            // Without it, the cost is applied with no pre-check.
            if (checkNum)
            {
                var error = role.CheckCostX(classId, amount);
                if (error != null)
                {
                    context.Print($"{App.Name}-{role.Name}-{role.Guid}扣除{amount}个{classId}道具失败：{error}");
                    return;
                }
            }

            role.CostItem(classId, amount, CurrencySource.GM.ToString());
            context.Print($"{App.Name}-{role.Name}-{role.Guid}扣除{amount}个{classId}道具");
        }

        /// <summary>
        /// Lowers the holding down to amount by costing the difference. For example, owning 10 with
        /// amount 4 costs 6 and leaves 4. Owning exactly amount costs 0, and owning less than
        /// amount changes nothing.
        /// </summary>
        internal static void DoFixItems(Role role, int item, int amount)
        {
            var owned = role.GetItemNum(item);
            if (owned >= amount)
            {
                role.CostItem(item, owned - amount, CurrencySource.GM.ToString());
            }
        }

        internal static void DoAddDiamond(Role role, int amount)
        {
            role.AddDiamond(amount, CurrencySource.GM.ToString());
        }

        /// <summary>
        /// Diamonds go through UseDiamond and other items through CostItem. In both branches a
        /// shortfall only prints a warning, and the deduction still takes what is there.
        /// </summary>
        internal static void DoSubItems(ExecutionContext context, Role role, int item, int amount)
        {
            if (item == Role.Diamond)
            {
                if (role.Profile.Diamond < amount)
                {
                    context.Print($"{App.Name}-{role.Name}-{role.Guid}钻石不足，当前拥有 {role.Profile.Diamond} ！！！");
                }

                // For example, with 50 diamonds and an amount of 80, the warning is printed and 50
                // are deducted.
                int diamondCost = Math.Min(amount, (int)role.Profile.Diamond);
                role.UseDiamond(diamondCost, CurrencySource.GM.ToString());
                context.Print($"{App.Name}-{role.Name}-{role.Guid}扣除钻石完成，实际扣除{diamondCost}，当前拥有 {role.Profile.Diamond}");
            }
            else
            {
                int currNum = role.GetItemNum(item);
                if (amount > currNum)
                {
                    context.Print($"{App.Name}-{role.Name}-{role.Guid}扣除道具{item}不足，当前拥有 {currNum} ！！！");
                }

                // The cost is capped at the current count, and the completion line re-reads the
                // count after the cost is applied.
                int cost = Math.Min(amount, currNum);
                role.CostItem(item, cost, CurrencySource.GM.ToString());
                context.Print($"{App.Name}-{role.Name}-{role.Guid}扣除道具{item}完成，实际扣除{cost}，当前拥有 {role.GetItemNum(item)}");
            }
        }

        /// <summary>
        /// An unknown uid does nothing. Otherwise the emblem is taken off every unit in its
        /// Equipers before it is removed, so no unit is left wearing it.
        /// </summary>
        internal static void DoRemoveEmblem(Role role, string uid)
        {
            var emblem = role.Emblems.Get(uid);
            if (emblem != null)
            {
                if (emblem.Equipers != null && emblem.Equipers.Count > 0)
                {
                    foreach (long iid in emblem.Equipers)
                    {
                        role.Player.TakeOffEmblem(emblem.IID, iid);
                    }
                }
                role.Emblems.Remove(emblem.Index);
            }
        }

        /// <summary>
        /// Resets the six run fields of the theme to zero. If all six are already zero or below,
        /// the method stops with a "clean" message instead.
        /// </summary>
        internal static void DoFixThemeMergeBigWatermelon(ExecutionContext context, Role role, int themeId)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(themeId);
            if (theme == null)
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid} MergeBigWatermelon theme not found: {themeId}");
                return;
            }

            // The old values are kept only for the log line that reports old -> 0.
            var oldSeed = theme.Seed;
            var oldRunLevel = theme.RunLevel;
            var oldRunShakePropTimes = theme.RunShakePropTimes;
            var oldRunBuoyancyPropTimes = theme.RunBuoyancyPropTimes;
            var oldRunShakePropBuyTimes = theme.RunShakePropBuyTimes;
            var oldRunBuoyancyPropBuyTimes = theme.RunBuoyancyPropBuyTimes;

            if (oldSeed <= 0 && oldRunLevel <= 0 && oldRunShakePropTimes <= 0 && oldRunBuoyancyPropTimes <= 0 &&
                oldRunShakePropBuyTimes <= 0 && oldRunBuoyancyPropBuyTimes <= 0)
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid} MergeBigWatermelon run state already clean");
                return;
            }

            theme.Seed = 0;
            theme.RunLevel = 0;
            theme.RunShakePropTimes = 0;
            theme.RunBuoyancyPropTimes = 0;
            theme.RunShakePropBuyTimes = 0;
            theme.RunBuoyancyPropBuyTimes = 0;

            context.Print($"{App.Name}-{role.Name}-{role.Guid} fixed MergeBigWatermelon run state theme:{themeId} seed:{oldSeed}->0 level:{oldRunLevel}->0 shake:{oldRunShakePropTimes}/{oldRunShakePropBuyTimes}->0/0 buoyancy:{oldRunBuoyancyPropTimes}/{oldRunBuoyancyPropBuyTimes}->0/0");
        }

        /// <summary>
        /// Unlike the method above, this one resets the run fields with no clean check. It can also
        /// give back one join, and it refunds prop purchases in diamonds.
        /// </summary>
        internal static void DoFixThemeMergeBigWatermelonFailureBalance(ExecutionContext context, Role role, int refundPropBuyTimes, int themeId, bool restoreJoinTimes)
        {
            ThemeMergeBigWatermelon theme = role.GetTheme<ThemeMergeBigWatermelon>(themeId);
            if (theme == null)
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid} MergeBigWatermelon theme not found: {themeId}");
                return;
            }

            // The buy counts must be captured before they are zeroed, because the default refund
            // below adds them together.
            var oldSeed = theme.Seed;
            var oldRunLevel = theme.RunLevel;
            var oldRunShakePropTimes = theme.RunShakePropTimes;
            var oldRunBuoyancyPropTimes = theme.RunBuoyancyPropTimes;
            var oldRunShakePropBuyTimes = theme.RunShakePropBuyTimes;
            var oldRunBuoyancyPropBuyTimes = theme.RunBuoyancyPropBuyTimes;
            var oldJoinTimes = theme.JoinTimes;

            theme.Seed = 0;
            theme.RunLevel = 0;
            theme.RunShakePropTimes = 0;
            theme.RunBuoyancyPropTimes = 0;
            theme.RunShakePropBuyTimes = 0;
            theme.RunBuoyancyPropBuyTimes = 0;

            // JoinTimes is lowered only when restoring was asked for and the count is above zero,
            // so it never goes below zero.
            if (restoreJoinTimes && theme.JoinTimes > 0)
            {
                theme.JoinTimes--;
            }

            // A negative refundPropBuyTimes means the recorded buy counts are used instead. For
            // example, -1 with 2 shake buys, 1 buoyancy buy and a prop cost of 20 gives 3 × 20 =
            // 60 diamonds.
            int propBuyTimesRefund = refundPropBuyTimes >= 0 ? refundPropBuyTimes : oldRunShakePropBuyTimes + oldRunBuoyancyPropBuyTimes;
            int diamondRefund = propBuyTimesRefund * ThemeComponentSystem.GetMergeBigWatermelonPropCost();
            // A refund of zero calls no AddDiamond, but the log line is still printed.
            if (diamondRefund > 0)
            {
                role.AddDiamond(diamondRefund, CurrencySource.GM.ToString());
            }

            context.Print($"{App.Name}-{role.Name}-{role.Guid} fixed MergeBigWatermelon failed balance theme:{themeId} seed:{oldSeed}->0 level:{oldRunLevel}->0 shake:{oldRunShakePropTimes}/{oldRunShakePropBuyTimes}->0/0 buoyancy:{oldRunBuoyancyPropTimes}/{oldRunBuoyancyPropBuyTimes}->0/0 join:{oldJoinTimes}->{theme.JoinTimes} refundPropBuyTimes:{propBuyTimesRefund} refundDiamond:{diamondRefund}");
        }

        /// <summary>
        /// Decomposes one hero equipment by UID. The UID must parse, the item must exist, and its
        /// quality must not be below Gold. Rewards are computed from the item before it is removed.
        /// After removal they are granted together with one of item 8400.
        /// </summary>
        internal static void DoDecomposeEquipGod(ExecutionContext context, Role role, string eqUid)
        {
            if (!RadixHelper.IsUID(eqUid))
            {
                context.Print("输入装备UID错误：" + eqUid);
                return;
            }
            HeroEquipEns ens = role.HeroEquips.Get(RadixHelper.UID(eqUid));
            if (ens == null)
            {
                context.Print("不存在装备：" + eqUid);
                return;
            }

            var quality = ens.GetQuality();
            if (quality.IsQualitySmaller(Quality.Gold))
            {
                context.Print($"装备不是神装：{ens.GetQuality()}---{eqUid}");
                return;
            }
            int classId = ens.ClassId;
            EquipType pos = ItemConfigCategory.Instance.GetEquipType(classId);
            RewardInfos infos = EquipHelper.GetEquipDecompose(ens, pos);
            // An equipped item is first cleared from its unit's slot, and a TakeOffEquip message
            // is queued. Equiper is reset to 0 even when that unit is not found.
            if (ens.IsEquip)
            {
                var proPos = ItemConfigCategory.Instance.GetEquipType(classId);
                UnitEns unitEns = role.Player.GetUnit(ens.Equiper);
                if (unitEns != null)
                {
                    unitEns.SetEquip(proPos, 0);
                }
                ens.Equiper = 0;

                if (unitEns != null)
                {
                    role.Player.AddExtraMessage((int)ExtraMessageType.TakeOffEquip, unitEns.IID);
                }
            }
            role.Player.HeroEquips.Remove(ens.Index);

            role.Player.GiveBonus(infos, CurrencySource.GM.ToString());

            role.GiveBonus(8400, 1, CurrencySource.GM.ToString());
            context.Print($"神装扣除成功：{classId}");
        }

        /// <summary>
        /// Bundles the role and context so the private overload can take them by ref as a single
        /// argument.
        /// </summary>
        struct DecomposeState
        {
            public Role role;
            public ExecutionContext context;
        }

        /// <summary>
        /// Tries a direct bag lookup from the class id first. If that finds nothing, it scans
        /// Player.Equips and decomposes only the first item whose ClassId matches. When nothing
        /// matches, only the scan message is printed.
        /// </summary>
        internal static void DoDecomposeEquipGod(ExecutionContext context, Role role, int classId)
        {
            DecomposeState state;
            state.role = role;
            state.context = context;
            var uid = RadixHelper.UID(classId);


            EquipEns bag = state.role.Player.GetBagEquip(RadixHelper.UID(uid));
            if (bag != null)
            {
                state.context.Print("直接扣除：" + classId);
                DoDecomposeEquipGod(bag, ref state);
                return;
            }

            state.context.Print("背包遍历扣除：" + classId);
            ICollection<object> list = state.role.Player.Equips.Values;
            foreach (EquipEns item in list)
            {
                if (item.ClassId == classId)
                {
                    DoDecomposeEquipGod(item, ref state);
                    break;
                }
            }
        }

        /// <summary>
        /// Rewards are computed before CostEquip removes one of the item. The rewards and one of
        /// item 8400 are then granted.
        /// </summary>
        private static void DoDecomposeEquipGod(EquipEns equip, ref DecomposeState state)
        {

            var pos = ItemConfigCategory.Instance.GetEquipType(equip.ClassId);
            RewardInfos infos = EquipHelper.GetEquipDecompose(equip, pos);
            state.role.Player.CostEquip(equip.Index, 1, CurrencySource.GM.ToString());
            state.role.Player.GiveBonus(infos, CurrencySource.GM.ToString());
            state.role.GiveBonus(8400, 1, CurrencySource.GM.ToString());
            state.context.Print($"神装扣除成功：{equip.ClassId}");
        }

        /// <summary>
        /// Picks the first unit of the class that is Orange at level 1. It refuses units above
        /// Orange, above level 1, or with awaken above 1. It then looks up the unit's piece in
        /// activity 40's configs.
        /// </summary>
        internal static void DoReclaimHeroOrange(ExecutionContext context, Role role, int classId)
        {
            List<long> unitList = role.GetUnitList(classId);
            if (unitList == null)
            {
                context.Print($"英雄不存在，无法回收：{classId}");
                return;
            }


            UnitEns unit = null;
            foreach (long iid in unitList)
            {
                UnitEns item = role.GetUnit(iid);
                if (item.Quality == (int)Quality.Orange && item.Level == 1)
                {
                    unit = item;
                    break;
                }
            }

            if (unit == null)
            {
                context.Print($"英雄不存在，无法回收：{classId}");
                return;
            }

            if (unit.Quality.IsQualityGreater(Quality.Orange))
            {
                context.Print($"英雄未初始化，无法回收：{unit.Quality}");
                return;
            }


            if (unit.Level > 1)
            {
                context.Print($"英雄等级未初始化，无法回收：{unit.Level}");
                return;
            }

            if (unit.Awaken > 1)
            {
                context.Print($"英雄觉醒未初始化，无法回收：{unit.Awaken}");
                return;
            }

            int pieceId = SingleComponent<ItemHelper>.Instance.GetUnitPieceID(classId);
            var activityDailyChargeShop = role.GetActivity<ActivityShop>(40);
            var activityConfigs = activityDailyChargeShop.GetConfigs();
            foreach (var item in activityConfigs)
            {
                var info = item.Value as ActivityDailyChargeShopConfig;
                // The unit is removed only when a config's BonusId1 equals the piece id. The
                // refund is that config's CostItem × Price, and the method returns after the first
                // match.
                if (info.BonusId1 == pieceId)
                {
                    role.Player.RemoveUnit(unit.IID, CurrencySource.GM.ToString(), true);
                    role.GiveBonus(info.CostItem, info.Price, CurrencySource.GM.ToString());
                    context.Print($"[{role.Guid}|]" + "英雄回收成功");
                    return;
                }
            }
            // When no config matches, the unit is kept and only the failure message is printed.
            context.Print($"[{role.Guid}|]" + "英雄回收失败");
        }

        /// <summary>
        /// Missing or equipped emblems are refused. Both slots get the new skill ids, and each slot
        /// keeps its current second value, which is the slot's level in the overload below.
        /// </summary>
        internal static void DoModifyEmblem(ExecutionContext context, Role role, string iid, int lSkill, int rSkill)
        {
            EmblemEns ens = role.Emblems.Get(RadixHelper.UID(iid));
            if (ens == null)
            {
                context.Print("不存在纹章：" + iid);
                return;
            }

            if (ens.IsEquip)
            {
                context.Print($"穿戴无法修改：{ens.ClassId}");
                return;
            }

            (int, int) leftSkill = ens.GetSkillInfo(0);
            (int, int) rightSkill = ens.GetSkillInfo(1);
            ens.AddSkill(0, lSkill, leftSkill.Item2);
            ens.AddSkill(1, rSkill, rightSkill.Item2);

            context.Print($"替换成功：{ens.ClassId}");
        }

        /// <summary>
        /// Same checks as the overload above, but the level of each slot is set explicitly along
        /// with its skill.
        /// </summary>
        internal static void DoModifyEmblem(ExecutionContext context, Role role, string iid, int lSkill, int lLevel, int rSkill, int rLevel)
        {
            EmblemEns ens = role.Emblems.Get(RadixHelper.UID(iid));
            if (ens == null)
            {
                context.Print("不存在纹章：" + iid);
                return;
            }

            if (ens.IsEquip)
            {
                context.Print($"穿戴无法修改：{ens.ClassId}");
                return;
            }

            (int, int) l1 = ens.GetSkillInfo(0);
            (int, int) l2 = ens.GetSkillInfo(1);
            ens.AddSkill(0, lSkill, lLevel);
            ens.AddSkill(1, rSkill, rLevel);

            context.Print($"替换成功：{ens.ClassId}");
        }
    }
}

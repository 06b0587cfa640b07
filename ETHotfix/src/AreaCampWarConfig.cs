/*
 * Gathers the client-side numbers for the camp war season: token limits and recovery, election
 * costs, text limits, auction timing and the daily truce hours. CreateTimer lays the season out as
 * a ChainTimer from its start and end times, placing settlement, both auction phases and dividend
 * compensation relative to the end, and throws when they do not fit. GetAuctionNextPrice walks a
 * tiered increment table, and CalculateAuctionDividend scales, clamps and boosts an estimated
 * dividend. CampWarState lists state codes in the order the timer reaches them, and its predicates
 * compare ranges of those codes, so renumbering changes which stages each check allows.
 */
using System;

namespace ETHotfix
{
    /// <summary>
    /// 余烬纷争玩法客户端常量结构。
    /// </summary>
    public static class AreaCampWarConfig
    {
        /// <summary>派系数量。</summary>
        public const int FactionCount = 4;
        /// <summary>副首领上限。</summary>
        public const int DeputyLimit = 3;
        /// <summary>集火目标数量上限。</summary>
        public const int FocusTargetLimit = 3;
        /// <summary>调兵指令长度上限。</summary>
        public const int DispatchListLimit = 100;
        /// <summary>竞选施政文字长度上限。</summary>
        public const int CandidateTextMaxLength = 60;

        public static int JoinRecentActiveMin => 0;
        /// <summary>兵权初始值</summary>
        public static int InitAttackToken => 7;
        /// <summary>调兵初始值</summary>
        public static int InitMoveToken => 5;
        /// <summary>兵权上限值</summary>
        public static int MaxAttackToken => 20;
        /// <summary>调兵上限值</summary>
        public static int MaxMoveToken => 10;
        /// <summary>兵权恢复间隔(秒)</summary>
        public static int AttackTokenRecoverInterval => 3*60*60;
        /// <summary>调兵恢复间隔(秒)</summary>
        public static int MoveTokenRecoverInterval => 24 * 60 * 60;
        /// <summary>攻破一城没收派系战力百分比。</summary>
        public static int BreakPowerPercent => 35;
        /// 胜利方胜利荣誉。
        public const int BattleWinHonor = 240;

        /// <summary>竞选报名消耗钻石</summary>
        public static int ElectionApplyDiamondCost => 1000;

        /// <summary>竞选失败退还钻石比例（百分数）</summary>
        public static int ElectionFailRefundRatio => 70;

        /// 首投价格
        public static int FirstVoteDiamond => 50;

        /// <summary>弹劾副首领所需离线时长(秒)</summary>
        public static int DeputyImpeachOfflineTime => 36 * 60 * 60;

        /// <summary>弹劾成员所需离线时长(秒)</summary>
        public static int MemberImpeachOfflineTime => 48 * 60 * 60;

        public const int IncomeSettleInterval = 60;

        /// 自动候选人数量
        public const int AutoCandidateCount = 3;

        /// <summary>新版赛季时间模型：每天 00:00-10:00 停战。</summary>
        public const int TruceStartHour = 0;
        /// <summary>
        /// Truce covers hours 0 through 9; hour 10 is the first hour outside it, as IsTruceTime
        /// checks.
        /// </summary>
        public const int TruceEndHour = 10;

        /// <summary>赛季播报最大长度。</summary>
        public const int AnnouncementMaxLength = 120;

        /// <summary>派系战况最多保留条数。</summary>
        public const int FactionNewsLimit = 50;

        /// <summary>派系号令最大长度。</summary>
        public const int FactionOrderTextMaxLength = 100;

        // Season timeline offsets relative to the ChainTimer start time.
        // Registration closes at T+2 days.
        public const int RegisterEndOffset = 2 * 24 * 60 * 60;
        public const int CandidacyEndOffset = 3 * 24 * 60 * 60;
        public const int VoteEndOffset = 4 * 24 * 60 * 60;
        /// <summary>
        /// Voting ends and fighting starts at the same offset, 345600 seconds.
        /// </summary>
        public const int RunningStartOffset = 4 * 24 * 60 * 60;
        // 两次竞拍合计 3720 秒，结算统一在赛季结束前 277,200 秒开始。
        public const int SettlementOffsetFromEnd = 3 * 24 * 60 * 60 + 5 * 60 * 60;
        /// <summary>派系 120 秒预热、1680 秒第一阶段竞拍和 120 秒结果公示。</summary>
        public const int AuctionFactionPrepareDuration = 120;
        public const int AuctionFactionBiddingDuration = 1680;
        public const int AuctionFactionResultAndWorldPrepareDuration = 120;
        public const int AuctionFactionResultDuration = 120;
        /// <summary>公会 120 秒预热、1680 秒第二阶段竞拍和 120 秒公会结果公示。</summary>
        public const int AuctionWorldPrepareDuration = 120;
        public const int AuctionWorldBiddingDuration = 1680;
        public const int AuctionWorldResultDuration = 120;
        /// <summary>
        /// 120 + 1680 + 120 + 1680 + 120 = 3720; AuctionFactionResultDuration and
        /// AuctionWorldPrepareDuration are left out because they overlap in the single 120-second
        /// slot counted here.
        /// </summary>
        public const int AuctionDuration = AuctionFactionPrepareDuration + AuctionFactionBiddingDuration
            + AuctionFactionResultAndWorldPrepareDuration
            + AuctionWorldBiddingDuration + AuctionWorldResultDuration;
        /// <summary>派系结果公示次日补发拍卖分红的整点（时）。</summary>
        public const int AuctionCompensationHour = 5;
        /// <summary>拍卖预估金币分红固定参与比例，万分比。</summary>
        public static int AuctionDividendRate => 1000;
        /// <summary>拍卖预估金币分红固定下限。</summary>
        public static int AuctionDividendMinimum => 10;
        /// <summary>拍卖预估金币分红固定上限。</summary>
        public static int AuctionDividendMaximum => 1000;
        /// <summary>公示期三个榜的缓存秒数。</summary>
        public const int PublicityFigureCacheDuration = 300;

        /// <summary>
        /// 启动余烬纷争客户端赛季计时器。
        /// </summary>
        public static ETModel.ChainTimer StartClient(long startTime, long endTime, System.Action<ETModel.ChainTimer> handler = null)
        {
            // Same layout as CreateTimer, so its range checks can throw from here before the
            // 90-second shift and start are applied.
            ETModel.ChainTimer timer = CreateTimer(startTime, endTime);

            timer.SetHandler(handler)
                 .SetOffset(90) // * 本地对服务端计时器往后偏移 90 秒
                 .ConfigDebug(true)
                 .ConfigSkipLoop(true)
                 .ConfigSkipNode(true)
                 .Start();
            return timer;
        }

        /// <summary>
        /// 创建一次余烬纷争赛季计时器。
        /// </summary>
        public static ETModel.ChainTimer CreateTimer(long startTime, long endTime)
        {
            if (startTime <= 0L) throw new ArgumentOutOfRangeException(nameof(startTime), "余烬纷争赛季开始时间必须由主题活动提供");
            if (endTime <= startTime) throw new ArgumentOutOfRangeException(nameof(endTime), "余烬纷争赛季结束时间必须晚于开始时间");
            int duration = (int)(endTime - startTime);
            // Example: an 8-day season is 691200 seconds, so settlement starts at 691200 − 277200
            // = 414000; a 7-day season gives 327600, which is not past 345600, so it throws.
            int settlementOffset = duration - SettlementOffsetFromEnd;
            // 报名、竞选和投票共 4 天，结算前必须留出征战阶段。
            if (settlementOffset <= RunningStartOffset)
            {
                throw new ArgumentOutOfRangeException(nameof(endTime), "余烬纷争活动时长不足以覆盖报名、竞选、计票和征战阶段");
            }
            // 派系阶段 120 秒预热 + 1680 秒竞拍，其结果公示与公会阶段 120 秒预热重叠，
            // 公会阶段 1680 秒竞拍 + 120 秒结果公示，合计 3720 秒。
            int initialAuctionStart = settlementOffset;
            // With settlement at 414000: faction bidding 414120, faction result and world prepare
            // 415800, world bidding 415920, world result 417600, publicity 417720.
            int initialAuctionBiddingStart = initialAuctionStart + AuctionFactionPrepareDuration;
            int initialAuctionResultStart = initialAuctionBiddingStart + AuctionFactionBiddingDuration;
            int oscillationAuctionStart = initialAuctionResultStart; // 派系全部拍定后立即进入震荡
            int oscillationAuctionBiddingStart = oscillationAuctionStart + AuctionWorldPrepareDuration;
            int oscillationAuctionResultStart = oscillationAuctionBiddingStart + AuctionWorldBiddingDuration;
            int oscillationAuctionEnd = oscillationAuctionResultStart + AuctionWorldResultDuration;
            // 补发在派系结果公示次日 05:00 进行，且必须早于赛季结束。
            int auctionCompensationTime = ETModel.DateMgr.Game.GetDayStartTime(startTime + initialAuctionResultStart) + 24 * 60 * 60 + AuctionCompensationHour * 60 * 60;
            // checked turns an out-of-range offset into an OverflowException instead of a wrapped
            // value.
            int compensationOffset = checked((int)(auctionCompensationTime - startTime));
            // Compensation must come strictly after the world result ends and strictly before the
            // season end.
            if (oscillationAuctionEnd >= compensationOffset || compensationOffset >= duration)
            {
                throw new ArgumentOutOfRangeException(nameof(endTime), "余烬纷争活动时长不足以覆盖拍卖、公示和次日分红补发阶段");
            }

            ETModel.ChainTimer timer = ETModel.ChainTimer.Create("AreaCampWar");
            // Several states share an offset: Assign with Candidacy, Tally with Running,
            // Settlement with Auction and AuctionFactionPrepare, and AuctionFactionResult with
            // AuctionWorldPrepare; they are added in state-code order.
            timer.SetTime(startTime, endTime)
                // 计时节点格式统一为：整数偏移秒数 + 活动状态码。
                .AddNode(0, CampWarState.Register)
                .AddNode(RegisterEndOffset, CampWarState.Assign)
                .AddNode(RegisterEndOffset, CampWarState.Candidacy)
                .AddNode(CandidacyEndOffset, CampWarState.Vote)
                .AddNode(RunningStartOffset, CampWarState.Tally)
                .AddNode(RunningStartOffset, CampWarState.Running)
                .AddNode(settlementOffset, CampWarState.Settlement)
                .AddNode(settlementOffset, CampWarState.Auction)
                .AddNode(initialAuctionStart, CampWarState.AuctionFactionPrepare)
                .AddNode(initialAuctionBiddingStart, CampWarState.AuctionFactionBidding)
                .AddNode(initialAuctionResultStart, CampWarState.AuctionFactionResult)
                .AddNode(oscillationAuctionStart, CampWarState.AuctionWorldPrepare)
                .AddNode(oscillationAuctionBiddingStart, CampWarState.AuctionWorldBidding)
                .AddNode(oscillationAuctionResultStart, CampWarState.AuctionWorldResult)
                .AddNode(oscillationAuctionEnd, CampWarState.Publicity)
                .AddNode(compensationOffset, CampWarState.Compensation)
                .AddNode(duration, CampWarState.Finish);
            return timer;
        }

        /// <summary>
        /// 竞拍逐档加价表。最高价等于 int.MaxValue 时返回 0，调用方应按封顶拒绝继续加价。
        /// </summary>
        public static int GetAuctionNextPrice(int currentPrice)
        {
            // Examples: 500 → 550, 501 → 601, 4000 → 4500, 10001 → 11001. Non-positive prices
            // throw, and int.MaxValue returns 0 as the cap signal.
            if (currentPrice <= 0) throw new ArgumentOutOfRangeException(nameof(currentPrice), "拍卖当前价格必须为正数");
            if (currentPrice == int.MaxValue) return 0;
            // Relies on the tiers being ordered by ascending MaxInclusive: the first tier whose
            // bound is at least the price supplies the step.
            foreach (CampWarAuctionPriceStep step in s_AuctionPriceSteps)
            {
                if (currentPrice > step.MaxInclusive) continue;
                // Near the top the sum is clamped to int.MaxValue instead of overflowing, so the
                // next call on that price returns 0.
                return currentPrice <= int.MaxValue - step.Step ? currentPrice + step.Step : int.MaxValue;
            }
            return 0;
        }

        /// <summary>
        /// 计算单次拍卖预估可领取金币分红。参数只能是服务器已经确认的拍卖合法参数。
        /// </summary>
        public static long CalculateAuctionDividend(long totalAmount,
            int permanentBonusRate = 0, int specialBonusRate = 0)
        {
            if (totalAmount < 0L) throw new ArgumentOutOfRangeException(nameof(totalAmount), "拍卖分红参数超出合法范围");
            ValidateAuctionDividendConfig(permanentBonusRate, specialBonusRate);
            // AuctionDividendRate is in ten-thousandths, so 1000 takes 10%. Example: a total of
            // 3000 gives 300; 50 gives 5, raised to the minimum 10; 20000 gives 2000, cut to the
            // maximum 1000. The multiply is checked.
            long dividend = checked(totalAmount * AuctionDividendRate) / 10000L;
            dividend = Math.Min(Math.Max(dividend, AuctionDividendMinimum), AuctionDividendMaximum);
            return ApplyAuctionDividendBonus(dividend, permanentBonusRate, specialBonusRate);
        }

        /// <summary>
        /// 校验拍卖分红公共配置和加成参数。
        /// </summary>
        static void ValidateAuctionDividendConfig(int permanentBonusRate, int specialBonusRate)
        {
            // The rate and bounds are properties; this throws if the rate leaves 0 to 10000, the
            // minimum is not positive, or the maximum is below the minimum.
            if (AuctionDividendRate < 0 || AuctionDividendRate > 10000
                || AuctionDividendMinimum <= 0 || AuctionDividendMaximum < AuctionDividendMinimum)
            {
                throw new InvalidOperationException("拍卖分红公共配置超出合法范围");
            }
            if (permanentBonusRate < 0) throw new ArgumentOutOfRangeException(nameof(permanentBonusRate), "拍卖分红常驻加成不能为负数");
            if (specialBonusRate < 0) throw new ArgumentOutOfRangeException(nameof(specialBonusRate), "拍卖分红特殊加成不能为负数");
        }

        static long ApplyAuctionDividendBonus(long baseDividend, int permanentBonusRate, int specialBonusRate)
        {
            // Both bonuses multiply before a single final division, so truncation happens once.
            // Example: base 300 with rates 500 and 1000: 300 × 10500 = 3150000, × 11000 =
            // 34650000000, divided by 10^8 gives 346.
            long withPermanent = checked(baseDividend * (10_000L + permanentBonusRate));
            long withSpecial = checked(withPermanent * (10_000L + specialBonusRate));
            return withSpecial / 10_000L / 10_000L;
        }

        /// <summary>判断是否处于每日 00:00-10:00 的停战窗口。</summary>
        public static bool IsTruceTime(long time)
        {
            long dayStart = ETModel.DateMgr.Game.GetDayStartTime(time);
            // Integer hours since the day start: 09:59 gives 9 and is truce, 10:00 gives 10 and is
            // not.
            long offset = (time - dayStart) / 3600; // AreaCampWar UI timestamps are second-based.
            return offset >= TruceStartHour && offset < TruceEndHour;
        }

        /// <summary>停战窗口结束时间。</summary>
        public static long GetTruceEndTime(long time)
        {
            // Returns 0 outside the truce window, so callers must test for 0 before treating the
            // result as a time.
            return IsTruceTime(time) ? ETModel.DateMgr.Game.GetDayStartTime(time) + TruceEndHour * 3600 : 0;
        }

        /// <summary>
        /// The last tier's bound is int.MaxValue, so every positive price below it matches some
        /// tier.
        /// </summary>
        private static readonly CampWarAuctionPriceStep[] s_AuctionPriceSteps =
        {
            new CampWarAuctionPriceStep(500, 50), new CampWarAuctionPriceStep(1_000, 100),
            new CampWarAuctionPriceStep(2_000, 200), new CampWarAuctionPriceStep(4_000, 500),
            new CampWarAuctionPriceStep(10_000, 1_000), new CampWarAuctionPriceStep(999_999, 1_000),
            new CampWarAuctionPriceStep(int.MaxValue, 1_000)
        };
    }


    /// <summary>余烬纷争候选类型常量。</summary>
    public static class CampWarCandidateType
    {
        /// <summary>无候选。</summary>
        public const int None = 0;
        /// <summary>玩家报名。</summary>
        public const int PlayerApply = 9;

        /// <summary>判断类型是否为候选，避免 UI 把“无候选”当成玩家报名。</summary>
        public static bool IsCandidate(int type) { return type > None; }
    }

    /// <summary>
    /// 余烬纷争赛季阶段常量 — 必须与服务端 CampWarState 保持一致。
    /// </summary>
    public static class CampWarState
    {
        /// <summary>
        /// None lies outside every predicate range below, including InSeason.
        /// </summary>
        public const int None = 0;
        /// <summary>报名：沉淀公会成员快照、成员数量和公会战力。</summary>
        public const int Register = 1;
        /// <summary>分配：根据分组算法确定玩家所属派系和战区。</summary>
        public const int Assign = 2;
        /// <summary>竞选候选：成员在公会内自荐或申请副首领。</summary>
        public const int Candidacy = 3;
        /// <summary>竞选投票：成员在公会内投票选举。</summary>
        public const int Vote = 4;
        /// <summary>计票：服务端先计算当期权限并发放或重置利益积分，再设置下一期。</summary>
        public const int Tally = 5;
        /// <summary>征战：赛季核心玩法阶段，包括调兵、集火、架构加成等。</summary>
        public const int Running = 6;
        /// <summary>结算：服务端发放奖励，随后进入拍卖。</summary>
        public const int Settlement = 7;
        /// <summary>赛季拍卖：派系金币拍卖与公会碎片拍卖集中进行。</summary>
        public const int Auction = 8;
        /// <summary>派系拍卖预热。</summary>
        public const int AuctionFactionPrepare = 9;
        /// <summary>派系自动竞拍开启。</summary>
        public const int AuctionFactionBidding = 10;
        /// <summary>派系拍卖结果公示。</summary>
        public const int AuctionFactionResult = 11;
        /// <summary>公会拍卖预热，与派系拍卖结果公示同时进行。</summary>
        public const int AuctionWorldPrepare = 12;
        /// <summary>公会自动竞拍开启。</summary>
        public const int AuctionWorldBidding = 13;
        /// <summary>公会拍卖结果公示。</summary>
        public const int AuctionWorldResult = 14;
        /// <summary>手动拍卖已停止，只展示赛季完整战况。</summary>
        public const int Publicity = 15;
        /// <summary>补发拍卖分红。</summary>
        public const int Compensation = 16;
        /// <summary>赛季结束。</summary>
        public const int Finish = 17;

        /// <summary>判断是否处于赛季中。拍卖传送也需要保留赛季入口。</summary>
        public static bool InSeason(int state) { return state >= Register && state < Finish; }
        /// <summary>只有报名阶段允许真正加入赛季；拍卖阶段大厅只作为传送。</summary>
        public static bool CanJoin(int state) { return state == Register; }
        /// <summary>判断是否处于竞选候选阶段。</summary>
        public static bool CanCandidacy(int state) { return state == Candidacy; }
        /// <summary>判断是否处于投票阶段。</summary>
        public static bool CanVote(int state) { return state == Vote; }
        /// <summary>判断是否处于核心征战阶段。</summary>
        public static bool CanBattle(int state) { return state == Running; }
        /// <summary>余烬纷争已离开征战阶段但仍有拍卖内容时，可以重新进入备用大厅。</summary>
        public static bool CanQueryEntryNotice(int state, bool isAssigned)
        {
            // && binds before ||: true for Running when assigned, or for any state from
            // AuctionFactionBidding through AuctionWorldResult; Auction and AuctionFactionPrepare
            // are not included.
            return state == Running && isAssigned || state >= AuctionFactionBidding
                && state <= AuctionWorldResult;
        }
        /// <summary>判断是否处于拍卖流程。</summary>
        public static bool IsAuctionFlow(int state) { return state >= Auction && state <= AuctionWorldResult; }
        /// <summary>查询只需要赛季框架，派系拍卖和公会拍卖开关独立控制。</summary>
        public static bool CanQueryAuction(int state) { return state >= Auction && state < Finish; }
        /// <summary>
        /// Same range as CanQueryAuction: Auction through Compensation.
        /// </summary>
        public static bool CanQueryFactionAuction(int state) { return state >= Auction && state < Finish; }
        /// <summary>仅派系第一阶段竞拍允许加价。</summary>
        public static bool CanBidFactionAuction(int state) { return state == AuctionFactionBidding; }
        /// <summary>
        /// From AuctionWorldPrepare through Compensation.
        /// </summary>
        public static bool CanQueryWorldAuction(int state) { return state >= AuctionWorldPrepare && state < Finish; }
        public static bool CanBidWorldAuction(int state) { return state == AuctionWorldBidding; }
        /// <summary>拍卖流程中、公会结果公示前允许设置关注。</summary>
        public static bool CanSetAuctionWatch(int state) { return state >= Auction && state < AuctionWorldResult; }
        /// <summary>
        /// States from AuctionFactionBidding through AuctionWorldBidding, both inclusive.
        /// </summary>
        public static bool CanClaimAuctionRefund(int state) { return state >= AuctionFactionBidding && state <= AuctionWorldBidding; }
        /// <summary>派系结果公示后、补发阶段前可领取分红。</summary>
        public static bool CanClaimAuctionDividend(int state) { return state >= AuctionFactionResult && state < Compensation; }
    }
}

/*
 * Runs the cross-server cup on this game server. A weekly chain timer fires Start, vote, result
 * and Finish nodes, and it acts only when the Version and Number sent back by the zone match the
 * current week. Each vote node pays every eligible online role a fixed grant of vote coin per
 * round. Finish takes back each role's unspent coin and returns it by mail. Player commands are
 * checked against the same version and timer state and then forwarded to the zone over RPC, keyed
 * by the timer's start time. The dan-ladder commands handle joining, matched battles, worship and
 * reward claims, and Reset zeroes the cup state, reports to the zone and rebuilds the timer.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using ETModel;

namespace ETHotfix
{
    public static partial class CupMatchSystem
    {
        /// <summary>
        /// Only builds the timer. Version and Number stay at their defaults until
        /// MSG_CS2G_ZONECUP_SYNC_REMOTE fills them, so every node and guarded command is a no-op
        /// until then.
        /// </summary>
        public static void Awake(this CupMatchComponent self)
        {
            CreateTimer(self);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValid(this CupMatchComponent self)
        {
            // The cup is live only when Number is positive and the stored version equals this
            // week's timer start. After Reset both are 0, so this returns false until the zone
            // syncs again.
            return self.Number > 0 && self.Version == self.Timer.StartTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsVersionValid(this CupMatchComponent self)
        {
            // This is a weaker check than IsValid. Sync uses it so that roles still get their info
            // restamped, with CanJoin false, when Number is 0 for the current version.
            return self.Version == self.Timer.StartTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Trace(this CupMatchComponent self, string message)
        {
            // The timer's start description is put in front of every message, so log lines from
            // different weeks can be told apart.
            Log.Info($@"[ZoneCupG({self.Timer.StartTimeDesc})] {message}");
        }

        private static void OnTimer(this CupMatchComponent self, ChainTimer timer)
        {
            // Nodes for a week whose version has not been synced, or whose Number is 0, do
            // nothing.
            if (!self.IsValid())
            {
                return;
            }

            var state = timer.State;
            // Vote states are checked first; any state that is not a vote state, Start or Finish is
            // ignored.
            if (ZoneCupState.IsVote(state))
            {
                self.OnVote(timer);
            }
            else if (ZoneCupState.Start == state)
            {
                self.OnStart(timer);
            }
            else if (ZoneCupState.Finish == state)
            {
                self.OnFinish(timer);
            }
        }

        private static void OnStart(this CupMatchComponent self, ChainTimer timer)
        {
            // Dropping the list and zeroing the cookie makes the next UpdateVoteList see Now minus
            // 0, which is above 3, so it fetches fresh data for the new week.
            self.VoteList = null;
            self.VoteCookie = 0;
        }

        private static void OnVote(this CupMatchComponent self, ChainTimer timer)
        {
            // The round comes from the vote node's state. The version is the firing timer's start
            // time, and SyncVoteCoin compares it with each role's stored version, so only roles
            // synced to this week are paid.
            var round = ZoneCupState.GetRound(timer.State);
            var version = timer.StartTime;

            self.Trace($"广播发放第{round}轮竞猜币");

            // broadcast
            PlayerComponent.Instance.BroadcastAction(role => { self.SyncVote(role, version, round); }, "SyncVote");

            // 气泡
            BulletChatComponentSystem.Cleanup(BulletChatComponent.Instance, 1);
        }

        /// <summary>
        /// Localized once when the class loads, then reused by every refund mail that CleanVoteCoin
        /// posts.
        /// </summary>
        private static readonly string Mail_ZoneCupVoteTitle = Mail.Localize("Mail_ZoneCupVoteTitle");

        private static readonly string Mail_ZoneCupVoteContent = Mail.Localize("Mail_ZoneCupVoteContent");

        /// <summary>
        ///   跨服杯赛发送玩家竞猜币
        /// </summary>
        private static void OnFinish(this CupMatchComponent self, ChainTimer timer)
        {
            // Every role gets balanced=true. A role already refunded is skipped, and a role with
            // no coin only has its IsBalanced flag set.
            self.Trace("广播结算竞猜币");

            // broadcast
            PlayerComponent.Instance.BroadcastAction(r => { r.ZoneCup.CleanVoteCoin(true); }, "CleanVoteCoin");

            // 气泡
            BulletChatComponentSystem.Cleanup(BulletChatComponent.Instance, 1);
        }

        public static void Reset(this CupMatchComponent self)
        {
            // All cup fields go back to zero, which makes IsValid false until
            // MSG_CS2G_ZONECUP_SYNC_REMOTE sets them again. SyncRemote runs before CreateTimer, so
            // its request is keyed by the timer that is still in place.
            self.VoteList = null;
            self.VoteCookie = 0;
            self.Number = 0;
            self.Version = 0;
            self.LastNumber = 0;
            self.SyncRemote();
            self.CreateTimer();
        }

        private static void SyncVote(this CupMatchComponent self, Role role, long version, int round)
        {
            // Roles that are locked or offline are skipped by the broadcast. A role that logs in
            // during the same vote node can still collect the coin through Sync.
            if (!role.IsUnlock(103) || !role.Player.IsLoggedIn)
            {
                return;
            }

            role.ZoneCup.SyncVoteCoin(version, round);
        }

        /// <summary>
        /// The amount of coin granted to each eligible role for each vote round.
        /// </summary>
        const int ZoneCupVoteCoin = 50;

        private static void SyncVoteCoin(this ZoneCupInfo self, long version, int round)
        {
            // A role whose stored version is from another week gets nothing here. Sync has to
            // clear and restamp its info first.
            if (version != self.Version)
            {
                return;
            }

            // VoteRound holds the highest round already paid, so repeated calls within a round pay
            // nothing. With VoteRound 3, round 3 gives no coin, while round 4 gives 50 and sets
            // VoteRound to 4. If the role last got round 2 and the next call is for round 4, it
            // receives one grant, not two.
            if (self.VoteRound < round)
            {
                self.VoteRound = round;

                // 发放竞猜币
                ((IRoleObject)self).Domain.AddZoneCupVoteCoin(ZoneCupVoteCoin, "巅峰王者");
            }
        }

    #region 数据上下文

        public static int GetRound(this CupMatchComponent self)
        {
            // Reads the round number from whatever node the timer is currently on.
            return ZoneCupState.GetRound(self.Timer.State);
        }

    #endregion

    #region 赛程配置

        public static async ETTask UpdateTeam(this CupMatchComponent self, Role role)
        {
            // This is the silent team push, which just returns when it is refused.
            // CMD_ZONECUP_UPDATE_TEAM applies the same windows but answers with errors and hands
            // back the zone's reply.
            if (!self.IsValid())
            {
                return;
            }

            // A team update is accepted only in the Start-to-Group window or the
            // FinalPrepare-to-Final window, as judged by IsInRangeNoEnd.
            if (!self.Timer.IsInRangeNoEnd(ZoneCupState.Start, ZoneCupState.Group) &&
                !self.Timer.IsInRangeNoEnd(ZoneCupState.FinalPrepare, ZoneCupState.Final))
            {
                return;
            }

            var request = new DData(
                "guid", role.Guid,
                "team", role.Player.GetTeamDb(TeamType.ZoneCup));

            await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_UPDATE_TEAM, request);
        }

    #endregion

    #region 角色数据

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetCupVersion(this CupMatchComponent self)
        {
            // The cup version is the timer's week start time. Every cup call to the zone passes it
            // as the key argument of SendZone or PostZone.
            return self.Timer.StartTime;
        }

        public static void Sync(this CupMatchComponent self, Role role, bool updated = false)
        {
            // Brings a role's ZoneCupInfo in line with this server's cup.
            // MSG_CS2G_ZONECUP_SYNC_REMOTE calls it for each role with updated=true.
            if (!self.IsVersionValid() || !role.IsUnlock(103))
            {
                return;
            }

            var info = role.ZoneCup;

            var version = self.Version;
            // Reset is triggered by a new version, a forced update, or CanJoin disagreeing with
            // Number. For example, if Number goes from 0 to 8 under the same version, CanJoin
            // false no longer matches true, and the info is reset even without updated.
            if (version != info.Version || updated || info.CanJoin != self.Number > 0)
            {
                // The old version's unspent coin is refunded before Clear runs on the info.
                info.CleanVoteCoin(true);

                // version cached
                info.Clear();
                // updated it
                info.Version = version;

                // what's me ?
                info.CanJoin = self.Number > 0;
                info.CanWorship = self.Number > 0;
            }

            var state = self.Timer.State;
            // Once the timer has reached an over state, leftover coin is refunded. IsBalanced
            // stops a second balanced refund of the same info.
            if (ZoneCupState.IsOver(state))
            {
                info.CleanVoteCoin(true);
            }

            // In a vote state a role that missed the broadcast, for example by logging in later,
            // still gets the current round's coin. SyncVoteCoin's round check prevents double pay.
            if (ZoneCupState.IsVote(state))
            {
                info.SyncVoteCoin(version, ZoneCupState.GetRound(state));
            }
        }

        /// <summary>
        ///  发送竞猜币
        /// </summary>
        public static void CleanVoteCoin(this ZoneCupInfo self, bool balanced = false)
        {
            // 结算时发送
            if (balanced)
            {
                // 已经发送过
                if (self.IsBalanced)
                {
                    return;
                }

                // With balanced set, the flag is stamped even when there is no coin, so later
                // balanced calls return early. A call with balanced false refunds any coin and
                // leaves the flag alone.
                self.IsBalanced = true;
            }

            // Zero or negative coin leaves nothing to take back or mail.
            if (self.VoteCoin <= 0)
            {
                return;
            }

            int num = self.VoteCoin;

            var role = ((IRoleObject)self).Domain;

            // The coin is taken from the role and the same amount is attached to a mail as
            // CupVoteCoin, so unspent coin moves from the balance into the mailbox.
            role.SubZoneCupVoteCoin(num, "巅峰王者");

            // 未下线，takeAttach为false
            Mail.Personal.Create(Mail_ZoneCupVoteTitle, Mail_ZoneCupVoteContent, null)
                .SetAttach(BonusInfo.Build((int)BonusType.CupVoteCoin, num, 0L), "巅峰王者", false)
                .Post(role.Guid);
        }

    #endregion

        public static void SyncRemote(this CupMatchComponent self)
        {
            // Fire-and-forget post carrying this server's dist id. Version, Number and LastNumber
            // are only set from outside Reset by MSG_CS2G_ZONECUP_SYNC_REMOTE.
            Api.Zone.PostZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_SYNC_REMOTE, new DData(
                "dist", App.DistId));
        }

        /// <summary>
        /// 竞猜
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_VOTE(
            this CupMatchComponent self, Role role, DData args)
        {
            // num is the stake, round is the vote round, and target is the side, which CheckVote
            // limits to 1 or 2.
            int num = args.QueryInt("num");
            int round = args.QueryInt("round");
            int target = args.QueryInt("target");

            // 前置判定
            string error = self.CheckVote(role, round, target, num);
            // CheckVote returns string.Empty for a bad stake or a locked role, so those cases get
            // an empty error code.
            if (error != null)
            {
                return ResponseUtil.CommonError(error);
            }

            // 最新的投票阶段
            if (round != ZoneCupState.GetRound(self.Timer.State))
            {
                // Votes are accepted only for the round the timer is on now. A client still
                // showing round 3 after round 4 has opened is refused.
                return ResponseUtil.CommonError("ZoneCup_Vote_Expired");
            }

            // 敌我识别
            args.Set("role", role.Guid);
            args.Set("name", role.Name);
            // The role's guid, name and dist are written into the client's args before they are
            // forwarded.
            args.Set("dist", role.Figure.DistId);

            //发消息
            var result = await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_VOTE, args);
            // Coin is deducted only after the zone accepts the vote. On failure the balance and
            // vote record are unchanged, and the zone's error goes back to the client as it is.
            if (result.IsSuccess())
            {
                // 扣除竞猜币
                role.SubZoneCupVoteCoin(num, "巅峰王者");

                //竞猜记录
                role.ZoneCup.SetVote(round, target);
                // Recording the target makes GetVote positive for this round, so CheckVote rejects
                // any second vote in the same round.
                role.ZoneCup.SetVoteValue(round, num);
            }

            // response
            return result;
        }

        /// <summary>
        /// 竞猜列表
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_VOTE_LIST(
            this CupMatchComponent self, Role role, DData args)
        {
            if (!self.IsValid())
            {
                // When the cup is not live the reply is an empty success, not an error.
                return ResponseUtil.Success;
            }

            // 跨服杯是否已经结束
            var version = args.QueryLong("version");
            if (version != self.Version)
            {
                // A version other than the current one means the client's view belongs to another
                // week or to data that has since been reset.
                return ResponseUtil.CommonError("Data_Expired");
            }

            // 已经开赛，获取最新数据
            if (self.Timer.IsGreaterOrEqual(272))
            {
                // The list is refreshed only once the timer is at or past state 272. Before that,
                // whatever list is cached is used.
                await self.UpdateVoteList();
            }

            // 不用拉取数据
            int viewRound = ZoneCupState.GetViewVoteRound(self.Timer.State);
            if (viewRound <= 0)
            {
                // A view round of zero or less means no round can be shown yet.
                return ResponseUtil.Success;
            }

            // 空数据
            if (self.VoteList == null)
            {
                // Rounds can be shown, but no list has been fetched successfully.
                return ResponseUtil.CommonError("Data_Failed");
            }

            // Only the first viewRound entries are returned. A viewRound of 3 sends the first
            // three entries, even if the zone returned more.
            return new DData("datas", self.VoteList.Take(viewRound).ToArray());
        }

        /// <summary>
        ///  拉取最新的竞猜数据
        /// </summary>
        private static async ETTask UpdateVoteList(this CupMatchComponent self)
        {
            // 3s 冷却 & 首次必拉 & 二次拉取
            if (DateMgr.Game.Now - self.VoteCookie <= 3 &&
                (self.VoteList.Length > ZoneCupState.GroupRounds || !self.Timer.IsGreaterOrEqual(4112)))
            {
                // A fetch is skipped only when the last one was at most 3 seconds ago and either
                // the list already has more than GroupRounds entries or the timer is before state
                // 4112. The cookie is only set together with the list, so during that window
                // VoteList is non-null.
                return;
            }

            var result = await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_VOTE_LIST, DData.Empty);
            if (!result.IsSuccess())
            {
                // On failure the old list and cookie are kept, so the next request tries again.
                return;
            }

            var datas = result.QueryDataArray("datas");
            //同步竞猜榜单
            if (datas != null)
            {
                // A reply without datas also leaves the cache and cookie untouched.
                self.VoteList = datas;
                self.VoteCookie = DateMgr.Game.Now;
            }
        }

        /// <summary>
        /// 查看某轮竞猜信息
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_VOTE_MATCH(
            this CupMatchComponent self, Role role, DData args)
        {
            int round = args.QueryInt("round");

            // Rounds run from 1 to ZoneCupState.Rounds. Anything else is refused with an empty
            // code before any other check.
            if (round <= 0 || round > ZoneCupState.Rounds)
            {
                return ResponseUtil.CommonError(string.Empty);
            }

            if (!self.IsValid())
            {
                return ResponseUtil.Success;
            }

            var version = args.QueryLong("version");
            // GM调时间后，数据会重置
            if (version != self.Version)
            {
                return ResponseUtil.CommonError("Data_Expired");
            }

            // 未发起投票
            int state = ZoneCupState.VoteStates[round];
            // The zone is asked about a round only after that round's vote node has been reached.
            if (!self.Timer.IsGreaterOrEqual(state))
            {
                return ResponseUtil.CommonError("Data_Error");
            }

            // The client's args, including version and round, are forwarded unchanged.
            return await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_VOTE_MATCH, args);
        }

        /// <summary>
        /// 我的场次
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_MY_MATCH(
            this CupMatchComponent self, Role role, DData args)
        {
            if (!self.IsValid())
            {
                return ResponseUtil.Success;
            }

            // 晋级赛已结束
            if (!self.Timer.IsInRange(2, 24640))
            {
                // Outside timer states 2 to 24640 the reply is an empty success and the zone is
                // not contacted.
                return ResponseUtil.Success;
            }

            return await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_MY_MATCH, new DData(
                "guid", role.Guid));
        }

        /// <summary>
        /// 更新队伍
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_UPDATE_TEAM(
            this CupMatchComponent self, Role role, DData args)
        {
            if (!self.IsValid())
            {
                // Both refusals in this command, not live and outside the team windows, answer
                // ZoneCupInfo.Unavailable.
                return ResponseUtil.CommonError(ZoneCupInfo.Unavailable);
            }

            if (!self.Timer.IsInRangeNoEnd(ZoneCupState.Start, ZoneCupState.Group) &&
                !self.Timer.IsInRangeNoEnd(ZoneCupState.FinalPrepare, ZoneCupState.Final))
            {
                return ResponseUtil.CommonError(ZoneCupInfo.Unavailable);
            }

            var request = new DData(
                "guid", role.Guid,
                "team", role.Player.GetTeamDb(TeamType.ZoneCup));

            return await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_UPDATE_TEAM, request);
        }

        /// <summary>
        /// 加载选手编组
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_LOAD_GROUPS(
            this CupMatchComponent self, Role role, DData args)
        {
            if (!self.IsValid())
            {
                // When the cup is not live the reply is an empty success. Otherwise the client's
                // args go to the zone unchanged.
                return ResponseUtil.Success;
            }

            return await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_LOAD_GROUPS, args);
        }

        /// <summary>
        /// 加载实时赛场数据
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_LOAD_MATCH(
            this CupMatchComponent self, Role role, DData args)
        {
            if (!self.IsValid())
            {
                // Behaves like CMD_ZONECUP_LOAD_GROUPS: an empty success when the cup is not live,
                // otherwise a straight forward to the zone.
                return ResponseUtil.Success;
            }

            return await Api.Zone.SendZone(self.GetCupVersion(), (ushort)RpcMessages.ZONECUP_LOAD_MATCH, args);
        }

        /// <summary>
        ///  跨服本段位排行榜
        /// </summary>
        public static async ETTask<DData> CMD_ZONECUP_DAN_RANK(
            this CupMatchComponent self, Role role, DData args)
        {
            // There is no validity check. The request is keyed by the cup version even when the
            // cup is not live, and only the role's actor id is sent.
            return await Api.Zone.SendZone(self.GetCupVersion(),
                (ushort)RpcMessages.ZONECUP_DAN_RANK, new DData(
                    "role", role.ActorId));
        }

        /// <summary>
        /// A call from the zone that credits num coin to the role identified by me. If a role
        /// object is given, the coin is added inside its player's Run. Otherwise the args are
        /// pushed to the PushZoneCupVote handler, which adds the same amount.
        /// </summary>
        public static async ETTask<DData> CMD_CS2G_ZONECUP_VOTE(
            this CupMatchComponent self, Role role, string me, DData args)
        {
            // 已求助本服处理
            if (role != null)
            {
                int num = args.QueryInt("num");

                await role.Player.Run(r =>
                {
                    // 本服发放
                    r.AddZoneCupVoteCoin(num, "巅峰王者");
                }, nameof(CMD_CS2G_ZONECUP_VOTE));
            }
            // 求助本服处理
            else
            {
                // Success is returned without waiting for the push to be handled.
                PlayerComponent.Instance.Push(me, nameof(PushZoneCupVote), args);
            }

            // 已经投票
            return ResponseUtil.Success;
        }

        public static async ETTask MSG_CS2G_ZONECUP_SYNC_REMOTE(
            this CupMatchComponent self, DData args)
        {
            // Outside Reset, only this message sets Version, Number and LastNumber. IsValid
            // becomes true once version equals the timer start and num is positive.
            self.Version = args.QueryLong("version");
            self.Number = args.QueryInt("num");
            self.LastNumber = args.QueryInt("last");

            // broadcast
            PlayerComponent.Instance.BroadcastAction(role => { self.Sync(role, updated: true); }, "SyncRemote");

            // done
            await ETTask.CompletedTask;
        }

        public static async ETTask MSG_CS2G_ZONECUP_RESET(
            this CupMatchComponent self, DData args)
        {
            // Clears the state and then rebuilds the timer, as described in Reset.
            self.Reset();

            // done
            await ETTask.CompletedTask;
        }

        public static void TryJoinZoneDan(this CupMatchComponent self, Role role)
        {
            // Runs as an unawaited coroutine. A failure is only logged.
            JoinZoneDanAsync(self, role).Coroutine();
        }

        private static async ETVoid JoinZoneDanAsync(this CupMatchComponent self, Role role)
        {
            // 避免异步时跨天了
            role.ZoneDanInfo.LastViewTime = role.Weekly.Week;
            // The week and a view score of 1000 are written before the await, so they come from
            // the moment of the call, not the moment of the reply.
            role.ZoneDanInfo.LastViewScore = 1000;

            // With unlock set, CMD_ZONEDAN_JOIN leaves MaxRankId and the view fields as they are
            // whatever it gets back.
            var result = await self.CMD_ZONEDAN_JOIN(role, DData.Empty, unlock: true);
            if (!result.IsSuccess())
            {
                Log.Error($@"[ZoneDan]{role.Guid}加入失败：{result}");
            }
        }

        #region Api

        #region ZoneDan Api

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static long GetDanVersion(this CupMatchComponent self)
        {
            // The other dan commands are keyed by the config's time version directly. Only join
            // goes through GetDanSeason.
            return ZoneDanConfig.GetTimeVersion();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetDanSeason(this CupMatchComponent self)
        {
            // 为了留时间段为前一个赛季发段位结算奖励
            var ver = ZoneDanConfig.GetTimeVersion();
            // The season never goes below the cup timer's start. A config version of 100 with a
            // timer start of 200 gives 200.
            if (ver < self.Timer.StartTime)
            {
                ver = self.Timer.StartTime;
            }

            return ver;
        }

        public static async ETTask<DData> CMD_ZONEDAN_JOIN(this CupMatchComponent self, Role role, DData args, bool unlock = false)
        {
            var version = self.GetDanSeason();
            // The same version is used both as the routing key and in the request body.
            var result = await Api.Zone.SendZone(version, (ushort)RpcMessages.ZONEDAN_JOIN,
                new DData(
                    "iid", role.ActorId, // 发起方
                    "version", version
                ));

            // With unlock set, the reply is passed through without changes to the role's dan info.
            if (result.IsSuccess() && !unlock)
            {
                //积分和段位
                int score = result.QueryInt("score", 0);
                // The dan rank comes from the returned score and zone rank, and MaxRankId only
                // ever grows.
                int rank = ZoneDanConfigCategory.Instance.GetRank(score, result.QueryInt("rank"));
                var info = role.ZoneDanInfo;
                if (info.MaxRankId < rank)
                {
                    info.MaxRankId = rank;
                }

                //记录查看积分
                if (args.QueryBoolean("sign", false))
                {
                    // Score and week are recorded as last viewed only when args carry sign=true.
                    if (info.LastViewScore != score)
                    {
                        info.LastViewScore = score;
                    }

                    var lastViewTime = role.Weekly.Week;
                    if (info.LastViewTime != lastViewTime)
                    {
                        info.LastViewTime = lastViewTime;
                    }
                }
            }

            return result;
        }

        public static async ETTask<DData> CMD_ZONEDAN_MATE(this CupMatchComponent self, Role role)
        {
            // 检查购买挑战次数钻石
            int needDiamond = role.ZoneDanInfo.GetBuyBattleNumDiamond();
            // The diamond cost is checked here but spent only after the zone accepts the result,
            // so a failed match, a failed team load or a failed battle costs nothing.
            if (needDiamond > 0 && !role.CheckDiamond(needDiamond))
            {
                return ResponseUtil.CommonError("NotEnough_Diamond");
            }

            // 向zonedan请求匹配对手
            DData response = await Api.Zone.SendZone(self.GetDanVersion(), (ushort)RpcMessages.ZONEDAN_MATE,
                new DData(
                    "iid", role.ActorId, // 发起方
                    "name", role.Name // 名字
                ));

            if (!response.IsSuccess())
            {
                return response;
            }

            long battleId = response.QueryLong("id");
            var defender = response.QueryString("target");
            DData enemyTeam = await Api.Player.GetTeamAsync(defender, TeamType.ZoneCup);
            // If the opponent's team cannot be loaded, the zone gets ZONEDAN_BATTLE with only the
            // battle id. The same message is sent when the battle query fails.
            if (enemyTeam == null)
            {
                Api.Zone.PostZone(self.GetDanVersion(), (ushort)RpcMessages.ZONEDAN_BATTLE,
                    new DData(
                        "id", battleId));
                Log.EventRed(
                    $"{role.Name}/{role.Guid}在ZoneDan匹配对手{defender}，获取信息失败");
                return ResponseUtil.CommonError("Ladder_Match_Error");
            }

            // 播放战斗，使用ZoneCup
            const BattleType battleType = BattleType.ZoneDan;
            var seed = response.QueryLong("seed");
            // The battle is registered on the player only for the duration of QueryBattle and is
            // removed whether or not the query succeeds.
            role.Player.AddBattle(battleType, seed, enemyTeam);
            var myTeam = role.Player.GetTeamDb(TeamType.ZoneCup);
            // The battle type is ZoneDan, while both teams come from the ZoneCup team slot.
            DData action = await BattleHelper.QueryBattle(battleType, role.Player,
                new DData("team", myTeam, "cbv", BattleMgr.FVersion), BattleCheckKind.Battle);
            role.Player.RemoveBattle(battleType);
            if (!action.IsSuccess())
            {
                Api.Zone.PostZone(self.GetDanVersion(), (ushort)RpcMessages.ZONEDAN_BATTLE,
                    new DData(
                        "id", battleId));
                return action;
            }

            var logDb = action.QueryData("logDb");
            DData resultDb = action.QueryData("resultDb");

            bool isWin = logDb.QueryBoolean("iswin");
            // Both power values are read from the Power field inside each side's team data.
            long lpower = myTeam.QueryData("team").QueryLong("Power");
            long rpower = enemyTeam.QueryData("team").QueryLong("Power");

            // 通知zonedan本次战斗结果
            var requestZoneDan = new DData(
                "id", battleId,
                "win", isWin,
                "lpower", lpower,
                "rpower", rpower,
                "record", logDb
            );
            // The zone's reply to the result replaces action. It carries the post-battle ranks and
            // scores read below and the result returned to the client.
            action = await Api.Zone.SendZone(self.GetDanVersion(), (ushort)RpcMessages.ZONEDAN_RESULT, requestZoneDan);
            if (!action.IsSuccess())
            {
                return action;
            }

            //消耗钻石
            if (needDiamond > 0)
            {
                role.UseDiamond(needDiamond, "跨服段位赛");
            }

            //战斗结果校验
            int role_rank = action.QueryInt("lrank");
            int role_score = action.QueryInt("lscore");
            int enemy_rank = action.QueryInt("rrank");
            int enemy_score = action.QueryInt("rscore");
            var info = role.ZoneDanInfo;
            //次数
            if (isWin)
            {
                // A win bumps the win count, the max rank and the win streak, and a loss sets the
                // streak back to 0. Three wins and then a loss give streaks of 1, 2, 3 and then 0.
                info.WinCount++;
                //保存最大段位
                int rank = ZoneDanConfigCategory.Instance.GetRank(role_score, role_rank);
                if (info.MaxRankId < rank)
                {
                    info.MaxRankId = rank;
                    // 更新主线任务进度: 上阵指挥官m人到【跨服段位赛】n段，（n同时更新最高奖励档次节点，每赛季重置一次相关记录以供更新）
                    role.SetTaskMaxRecord(MainTaskType.ZoneDanRank, rank);
                }

                info.HornWinTimes++;
                role.Player.HornZoneDan(info.HornWinTimes);
            }
            else
            {
                info.HornWinTimes = 0;
            }

            // Every finished battle counts here. CMD_ZONEDAN_DAILY_REWARD compares this count and
            // WinCount with its thresholds.
            info.BattleCount++;
            //积分
            info.LastViewScore = role_score;
            info.LastViewTime = role.Weekly.Week;

            //竞技场日志  存储的时候只存双方的战斗力和段位，不存双方的积分，即后台查询当时积分为通过服务器传递过来的积分，后台查询当前的积分为玩家当前的积分
            int lrank = response.QueryInt("lrank");
            // lrank, lscore, rrank and rscore come from the match response, before the battle.
            // role_rank, role_score, enemy_rank and enemy_score come from the result reply. The
            // log records the role before, the role after, and the enemy after.
            int lscore = response.QueryInt("lscore");
            int ldan = ZoneDanConfigCategory.Instance.GetRank(lscore, lrank);
            int rrank = response.QueryInt("rrank");
            int rscore = response.QueryInt("rscore");
            int rdan = ZoneDanConfigCategory.Instance.GetRank(rscore, rrank);
            DA.LogZoneDanBattle(role.Player, 100, ETModel.DateMgr.Game.GetWeekStartTime().ToString(),
                new DData("rank", lrank, "score", lscore, "dan", ldan),
                new DData("rank", role_rank, "score", role_score, "dan", ZoneDanConfigCategory.Instance.GetRank(role_score, role_rank)),
                new DData("rank", enemy_rank, "score", enemy_score, "dan", ZoneDanConfigCategory.Instance.GetRank(enemy_score, enemy_rank)));

            //埋点
            enemyTeam.Set("rank", rdan);
            // The opponent data sent to the client gets the opponent's pre-battle dan and its
            // dist.
            enemyTeam.Set("dist", response.Query("dist"));

            //完成活动
            role.AddDailyTaskProg(DailyTaskType.JOIN_ZONEDAN, 1);

            // 【跨服段位赛】挑战m次
            role.AddTaskRecord(MainTaskType.ZoneDanChallenge, 1);

            // data
            return new DData(
                "seed", seed,
                "opponent", enemyTeam,
                "resultDb", resultDb,
                "result", action.Query("result"),
                "score", role_score,
                "rank", role_rank);
        }

        public static async ETTask<DData> CMD_ZONEDAN_WORSHIP(this CupMatchComponent self, Role role, DData args)
        {
            // Locked roles get NotOpen before anything is marked.
            if (!role.IsUnlock(103))
            {
                return ResponseUtil.CommonError("NotOpen");
            }

            int num = 0;
            int worshipType = args.QueryInt("type");

            switch (worshipType)
            {
                // 全部膜拜
                case 0:
                {
                    // Type 0 worships both 1 and 2 and pays 60 for each one not yet done. None
                    // done gives 120, one done gives 60, and both done gives 0.
                    if (!role.ZoneDanInfo.IsWorship(1))
                    {
                        role.ZoneDanInfo.SetWorship(1);
                        num += 60;
                    }

                    if (!role.ZoneDanInfo.IsWorship(2))
                    {
                        role.ZoneDanInfo.SetWorship(2);
                        num += 60;
                    }

                    break;
                }
                // Types 1 and 2 each pay 60 if not yet worshipped. Any other type pays nothing.
                case 1:
                case 2:
                {
                    // 个人膜拜
                    if (!role.ZoneDanInfo.IsWorship(worshipType))
                    {
                        role.ZoneDanInfo.SetWorship(worshipType);
                        num += 60;
                    }

                    break;
                }
            }

            // 膜拜个数
            if (num <= 0)
            {
                // Zero means everything asked for was already done or the type was unknown, and
                // that is reported as Data_Expired.
                return ResponseUtil.CommonError("Data_Expired");
            }

            // 碎片
            role.GiveBonus(BonusType.ZoneDanWorship, num, "跨服段位赛");

            return new DData(
                "num", num);
        }

        public static async ETTask<DData> CMD_ZONEDAN_DAILY_REWARD(this CupMatchComponent self, Role role, DData args)
        {
            // One call claims every unclaimed daily config whose threshold has been reached.
            // Configs of other task types are left alone.
            var info = role.ZoneDanInfo;
            var battleCount = info.BattleCount;
            var winCount = info.WinCount;
            foreach (var config in ZoneDanDailyTaskConfigCategory.Instance.Values)
            {
                if (info.IsDailyReward(config.Id))
                {
                    continue;
                }

                switch (config.TaskType)
                {
                    case DailyTaskType.ZONEDAN_BATTLE_TIME:
                    {
                        if (battleCount < config.NeedValue)
                        {
                            // Inside the switch, continue moves on to the next config. An unmet
                            // threshold leaves the reward unclaimed for a later call.
                            continue;
                        }

                        role.GiveBonus(config.GetBonusInfos(), "跨服段位赛");
                        info.SetDailyReward(config.Id);

                        break;
                    }
                    case DailyTaskType.ZONEDAN_WIN_TIME:
                    {
                        // With WinCount 3 and NeedValue 5, the reward stays open. It is paid and
                        // flagged once WinCount reaches 5.
                        if (winCount >= config.NeedValue)
                        {
                            role.GiveBonus(config.GetBonusInfos(), "跨服段位赛");
                            info.SetDailyReward(config.Id);
                        }

                        break;
                    }
                }
            }

            return ResponseUtil.Success;
        }

        public static async ETTask<DData> CMD_ZONEDAN_REACH_REWARD(this CupMatchComponent self, Role role, DData args)
        {
            var info = role.ZoneDanInfo;
            var max = info.MaxRankId;
            // Pays every rank from the first unclaimed one up to MaxRankId. If the first unclaimed
            // rank is 3 and MaxRankId is 5, ranks 3, 4 and 5 are flagged and paid in one call.
            var index = info.FirstUnRankReward(ZoneDanConfigCategory.Instance.MaxId);
            for (int i = index; i <= max; i++)
            {
                var config = ZoneDanConfigCategory.Instance.Get(i);
                // An id with no config is skipped without being flagged.
                if (config == null)
                {
                    continue;
                }

                info.SetRankReward(config.Id);
                int[] bonus_ids = config.ReachIds;
                int[] bonus_numbers = config.ReachNums;
                // ReachIds and ReachNums are paired by index, and the loop follows the length of
                // ReachIds.
                for (int j = 0, n = bonus_ids.Length; j < n; j++)
                {
                    role.GiveBonus(bonus_ids[j], bonus_numbers[j], "跨服段位赛");
                }
            }

            return ResponseUtil.Success;
        }

    #endregion

        /// <summary>
        /// Returns null when the vote may go ahead, otherwise an error code. Stakes must be
        /// positive multiples of 10 no larger than 1000, so 50 passes while 55, 0 and 1010 fail
        /// with string.Empty.
        /// </summary>
        public static string CheckVote(this CupMatchComponent self, Role role, int round, int target, int num)
        {
            // 投注数值
            if (num <= 0 || num % 10 != 0 || num > 1000)
            {
                return string.Empty;
            }

            // 阶段
            if (!role.IsUnlock(103))
            {
                return string.Empty;
            }

            // 数据格式
            if (round <= 0)
            {
                return "ZoneCup_Vote_Expired";
            }

            if (target != 1 && target != 2)
            {
                return "Data_Error";
            }

            // 可投注数
            if (role.ZoneCup.VoteCoin < num)
            {
                return "ZoneCup_Lack_VoteItem";
            }

            // 轮次投注只能一次
            if (role.ZoneCup.GetVote(round) > 0)
            {
                // A positive GetVote means a target has already been recorded for this round.
                return "ZoneCup_Voted";
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Node offsets are counted in seconds from the week start, and Day is one day of them.
        /// </summary>
        private const int Day = 86400;

        /// <summary>
        /// Builds and starts the cup's weekly timer from the server's opening (see ZoneCupState):
        /// Start on Monday, Group on Tuesday with rounds 1 to 6, FinalPrepare on Thursday, Final
        /// on Friday with rounds 7 to 12, Finish on Saturday. A round's vote opens at 10:00 and
        /// then every two hours, its result comes an hour and a half later. The timer it replaces
        /// is disposed first, so a reset leaves no old one running.
        /// </summary>
        public static void CreateTimer(this CupMatchComponent self)
        {
            self.Timer?.Dispose();
            self.Timer = CupTimer("ZoneCup")
                .ConfigSkipNode()
                .SetHandler(t => self.OnCupTimer(t));
            self.Timer.Start();
        }

        /// <summary>
        /// The cup's weekly timer with its nodes and no handler; the zone's stand-in follows the
        /// same nodes (Api.Zone.StartCupTimer).
        /// </summary>
        public static ChainTimer CupTimer(string name)
        {
            // Offsets count from the start of the week containing App.OpenTime, and SetInterval
            // repeats the node chain every week.
            ChainTimer timer = ChainTimer.Create(name).SetTime(DateMgr.Game.GetWeekStartTime(App.OpenTime));
            timer.AddNode(0, ZoneCupState.Start);
            timer.AddNode(Day, ZoneCupState.Group);
            AddRounds(timer, Day, 1);
            timer.AddNode(3 * Day, ZoneCupState.FinalPrepare);
            timer.AddNode(4 * Day, ZoneCupState.Final);
            // Final rounds continue numbering after the group rounds, starting at GroupRounds + 1.
            AddRounds(timer, 4 * Day, ZoneCupState.GroupRounds + 1);
            timer.AddNode(5 * Day, ZoneCupState.Finish);
            return timer.SetInterval(1, TimeUnitType.Week).ConfigSkipLoop();
        }

        private static void AddRounds(ChainTimer timer, int day, int first)
        {
            for (int i = 0; i < ZoneCupState.GroupRounds; i++)
            {
                // For the third round of a day, with i = 2, the vote node is at day + 36000 +
                // 14400 = day + 50400 and the result node at day + 55800.
                int vote = day + 10 * 3600 + i * 7200;
                timer.AddNode(vote, ZoneCupState.GetRoundState(first + i, ZoneCupState.Vote));
                timer.AddNode(vote + 5400, ZoneCupState.GetRoundState(first + i, ZoneCupState.Result));
            }
        }

        /// <summary>
        /// A cup this server has no version of yet (a new week, or a start in the middle of one)
        /// first asks the zone for this server's part.
        /// </summary>
        private static void OnCupTimer(this CupMatchComponent self, ChainTimer timer)
        {
            // StartTime changes with each weekly cycle, so the first node of a new week asks the
            // zone for data. SyncRemote does not change Version, so the OnTimer call right after
            // still fails IsValid for this node.
            if (self.Version != timer.StartTime)
            {
                self.SyncRemote();
            }
            self.OnTimer(timer);
        }
    }
}

/*
 * Runs a server's ladder of regions and score slots, and relays its cross-server god-region season
 * to the zone. Init loads Data (profile and members). Ready then starts a daily timer that stamps
 * and settles the ladder, and a weekly god timer that decides whether a host exists. A ladder
 * challenge is two-step. LOAD_OPPONENT stores a tagged enemy team on the player. STARTBATTLE
 * checks it again, marks both sides in BusyList and Battles while the battle query runs, then
 * applies the result through BalanceBattle. God-region commands mostly forward to the zone, keyed
 * by the current or previous god-timer loop.
 */
using ETModel;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static ETModel.ErrType;
using static ETModel.ResponseUtil;

namespace ETHotfix
{
    public static partial class CastlePeakSystem
    {
        /// <summary>
        /// Only builds and starts the timers. Their handlers read and write Data, so Init must have
        /// loaded it before any node fires.
        /// </summary>
        public static void Ready(this CastlePeakComponent self)
        {
            self.CreateTimer();
        }
        /// <summary>
        /// Data comes from GameplayDomain. Its Members are looked up by guid, by (region, score)
        /// slot, and per region as a score-keyed map.
        /// </summary>
        public static async ETTask Init(this CastlePeakComponent self)
        {
            self.Data = await GameplayDomain.Create<CastlePeak>();
        }
        /// <summary>
        /// Both timers are disposed and cleared. InSeason, Trace and the God* helpers read them
        /// without a null check, so those helpers only work between Ready and Unload.
        /// </summary>
        public static async ETTask Unload(this CastlePeakComponent self)
        {
            self.Timer?.Dispose();
            self.Timer = null;
            self.GodTimer?.Dispose();
            self.GodTimer = null;
        }
        /// <summary>
        /// The state is read from self.Timer, the timer this handler was registered on, while the
        /// loop start time comes from the passed timer.
        /// </summary>
        private static async ETTask OnTimer(this CastlePeakComponent self, ChainTimer timer)
        {
            int newState = self.Timer.State;
            switch (newState)
            {
                case CastlePeakState.Normal:
                    // A Normal node stamps the profile version with the timer's start time, so
                    // each daily loop gets its own version.
                    self.Data.Profile.Version = timer.StartTime;
                    break;
                case CastlePeakState.DailyBalance:
                    // The balance is awaited before the state is written, so a failed balance
                    // leaves the previous state stored.
                    await OnDailyBalance(self, timer);
                    break;
            }
            // Written for every state, including any state not handled by the switch above.
            self.Data.Profile.State = newState;
        }
        /// <summary>
        /// Settles the CastlePeak rank board at the node's time. The call is skipped when no one is
        /// on the ladder.
        /// </summary>
        private static async ETTask OnDailyBalance(this CastlePeakComponent self, ChainTimer timer)
        {
            self.Trace("开始每日结算");
            if (self.Data.Members.Count > 0)
            {
                await Api.Rank.BalanceRankAsync(RankType.CastlePeak, 0, timer.GetNodeTime(), 1);
            }
        }
        //////////////////////////////////////////////////////////
        #region Common
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Trace(this CastlePeakComponent self, string message)
        {
            // Every message carries the current timer's start description, which ties a log line
            // to the ladder day it belongs to.
            Log.Event($"[{nameof(CastlePeak)}({self.Timer.StartTimeDesc})] {message}");
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool InSeason(this CastlePeakComponent self)
        {
            // Ladder commands use this as their season gate. It depends only on the daily timer's
            // current node state.
            return CastlePeakState.InSeason(self.Timer.State);
        }
        /// <summary>
        /// The profile is always cleared. Members, and so every ladder position, are kept unless
        /// clear is true.
        /// </summary>
        public static void Reset(this CastlePeakComponent self, bool clear = false)
        {
            self.Data.Profile.Clear();
            if (clear)
            {
                self.Data.Members.Clear();
            }
            // A new timer is created here; CreateTimer disposes the one in Timer first.
            self.CreateTimer();
        }
        public static void Sync(this CastlePeakComponent self, Role role)
        {
            // A role with no member entry is synced as (First, 0), the same default GetPlayerData
            // gives.
            var (region, score) = self.GetPlayerData(role.Guid);
            role.CastlePeakInfo.SetScore(region, score);
            role.SetTaskMaxRecord(TaskType.CastlePeak, region);
        }
        public static (int Region, int Score) GetPlayerData(this CastlePeakComponent self, string guid)
        {
            var member = self.Data.GetMember(guid);
            // Absence is reported as score 0 in the first region, below every first-region slot,
            // because those slots run from 1 upward.
            if (member == null) return (CastlePeakRegion.First, 0);
            return (member.Region, member.Score);
        }
        /// <summary>
        /// A robot has no Guid. Its ActorId is BuildScore(region, score), the same id the top list
        /// gives empty slots, and CheckMatchRole passes such ids to CastlePeakConfig.IsRobot.
        /// </summary>
        private static CastlePeakRole CreateRobot(int region, int score)
        {
            return new CastlePeakRole
            {
                Score = score,
                Region = region,
                ActorId = CastlePeakConfig.BuildScore(region, score)
            };
        }
        private static CastlePeakRole CreatePlayer(string guid, long actorId, int region, int score)
        {
            return new CastlePeakRole
            {
                Guid = guid,
                ActorId = actorId,
                Region = region,
                Score = score
            };
        }
        /// <summary>
        /// Turns a stored member into the view sent to clients. Display fields are filled later by
        /// ResolveAsync.
        /// </summary>
        public static CastlePeakRole CreatePlayer(this CastlePeakMember member)
        {
            return CreatePlayer(member.Guid, member.ActorId, member.Region, member.Score);
        }
        /// <summary>
        /// An unknown id does nothing. This lets an outside caller end a battle early, which later
        /// makes STARTBATTLE report the battle as expired.
        /// </summary>
        public static void RemoveBattle(this CastlePeakComponent self, long id)
        {
            if (self.Battles.TryGetValue(id, out var battle))
            {
                self.RemoveBattle(battle);
            }
        }
        /// <summary>
        /// Returns true only for the call that actually removed the entry. STARTBATTLE relies on
        /// this to tell whether the battle was still registered when its query finished.
        /// </summary>
        private static bool RemoveBattle(this CastlePeakComponent self, CastlePeakBattle battle)
        {
            if (self.Battles.Remove(battle.Id))
            {
                self.BusyList.Remove(battle.Attacker);
                self.BusyList.Remove(battle.Defender);
                return true;
            }
            return false;
        }
        /// <summary>
        /// A battle with the same Id replaces the old entry. Only sides above the first region
        /// become busy, so a first-region attacker is never stopped by Battle_Exists_Mine.
        /// </summary>
        private static void AddBattle(this CastlePeakComponent self, CastlePeakBattle battle)
        {
            self.Battles[battle.Id] = battle;
            if (battle.AtkRegion > CastlePeakRegion.First)
            {
                self.BusyList.Add(battle.Attacker);
            }
            if (battle.DefRegion > CastlePeakRegion.First)
            {
                self.BusyList.Add(battle.Defender);
            }
        }
        /// <summary>
        /// Writes one battle report under KingCastlePeak for the receiver's guid. The args order is
        /// set by the two SendRecord calls in STARTBATTLE.
        /// </summary>
        private static void SendRecord(string receiver, params object[] args)
        {
            SingleComponent<LogRecordComponent>.Instance.Record(
                LogRecordType.KingCastlePeak, receiver, args);
        }
        #endregion
        //////////////////////////////////////////////////////////
        #region 匹配
        public static async ETTask<List<CastlePeakRole>> Match(
            this CastlePeakComponent self, Role role)
        {
            // Builds up to five opponents above the role, as members where a slot is taken or
            // robots where it is empty. In the first region, robots fill the slots above the
            // role's score, then the lowest slots of the second region fill the rest. Example: a
            // first-region max of 5 and score 3 give robots 4 and 5, then second-region slots 1 to
            // 3.
            var (region, score) = self.GetPlayerData(role.Guid);
            var members = self.Data.Members;
            List<CastlePeakRole> results = null;
            if (region <= CastlePeakRegion.First)
            {
                int maxReachScore = CastlePeakDataConfigCategory.Instance.GetMaxNum(CastlePeakRegion.First);
                // For a role not on the ladder (score 0), reachCount is min(max, 5), so it may get
                // first-region robots only.
                int reachCount = Math.Min(maxReachScore - score, 5);
                results = new List<CastlePeakRole>(5);
                for (int i = 1; i <= reachCount; i++)
                {
                    results.Add(CreateRobot(CastlePeakRegion.First, i + score));
                }
                if (reachCount < 5)
                {
                    for (int i = 1, count = 5 - reachCount; i <= count; i++)
                    {
                        var member = members.GetMember(CastlePeakRegion.Second, i);
                        if (member != null)
                        {
                            results.Add(member.CreatePlayer());
                        }
                        else
                        {
                            results.Add(CreateRobot(CastlePeakRegion.Second, i));
                        }
                    }
                }
            }
            else if (region <= CastlePeakRegion.Last)
            {
                int matchScore = CastlePeakDataConfigCategory.Instance.GetMaxNum(region);
                // Within 15 of the region's top, the role is offered the slots just above it.
                // Further down, it gets a random pick of the slots above it.
                if (score > matchScore - 15)
                {
                    // Only a role already at the top slot of the last region gets no list (results
                    // stays null).
                    if (score < matchScore || region < CastlePeakRegion.Last)
                    {
                        results = new List<CastlePeakRole>(5);
                        // Walks upward from score + 1. Example: max 100 and score 98 give slots 99
                        // and 100 here.
                        for (int i = score + 1; i <= matchScore; i++)
                        {
                            var member = members.GetMember(region, i);
                            if (member != null)
                            {
                                results.Add(member.CreatePlayer());
                            }
                            else
                            {
                                results.Add(CreateRobot(region, i));
                            }
                            if (results.Count >= 5) break;
                        }
                        // Tops the list up from the next region's lowest slots. In the example
                        // above, that adds slots 1 to 3 of the next region. The last region has no
                        // next region, so its list can stay short.
                        if (results.Count < 5 && region < CastlePeakRegion.Last)
                        {
                            region++;
                            for (int i = 1, count = 5 - results.Count; i <= count; i++)
                            {
                                var member = members.GetMember(region, i);
                                if (member != null)
                                {
                                    results.Add(member.CreatePlayer());
                                }
                                else
                                {
                                    results.Add(CreateRobot(region, i));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Here score is at most matchScore - 15. The candidates score+1 ..
                    // matchScore-5 therefore number at least 10, capped at 25. Example: score 10
                    // and max 100 give candidates 11 to 35.
                    var matchList = new List<int>(25);
                    matchScore = matchScore - 5; //不匹配接近前5名的玩家
                    for (int i = score + 1; i <= matchScore; i++)
                    {
                        matchList.Add(i);
                        if (matchList.Count >= 25) break;
                    }
                    // The random draw is put back in ascending score order, so that the Reverse
                    // below yields a descending list, as in the other branches.
                    matchList = RandomX.I.SelectItems(matchList, 5);
                    matchList.SortQ((lhs, rhs) => lhs - rhs);
                    results = new List<CastlePeakRole>(5);
                    foreach (int candidateScore in matchList)
                    {
                        var member = members.GetMember(region, candidateScore);
                        if (member != null)
                        {
                            results.Add(member.CreatePlayer());
                        }
                        else
                        {
                            results.Add(CreateRobot(region, candidateScore));
                        }
                    }
                }
            }
            // Every branch builds its list from low to high, so reversing it puts the highest slot
            // first.
            if (results != null && results.Count > 0)
            {
                results.Reverse();
            }
            // A region above Last leaves results null, and ResolveAsync returns early on null.
            await ResolveAsync(self, results);
            return results;
        }
        /// <summary>
        /// Display fields come from figure data looked up by Guid. The callback writes straight
        /// into the passed roles, so the list is updated in place.
        /// </summary>
        public static async ETTask ResolveAsync(this CastlePeakComponent self,
            IList<CastlePeakRole> members)
        {
            if (members == null || members.Count == 0)
            {
                return;
            }
            await Api.Figure.ResolveAsync(members, v => v.Guid, (v, figure) =>
            {
                v.Icon = figure.QueryInt(DK.CastlePeak.Icon);
                v.Frame = figure.QueryInt(DK.CastlePeak.HeadFrame);
                v.Power = figure.QueryLong(DK.CastlePeak.Power);
                v.Name = figure.QueryString(DK.CastlePeak.Name);
            });
        }
        /// <summary>
        /// Checks, in order, whether a challenge is allowed. It returns (null, false) when the
        /// challenge is allowed, and forMatch when the client's list is stale and a fresh Match
        /// should come back with the error.
        /// </summary>
        private static (string Error, bool ForMatch) CheckMatchRole(
            this CastlePeakComponent self, Role role, long actorId,
            int region, int score)
        {
            string error = null;
            bool forMatch = false;
            // The attacker's own busy state comes first and asks for no new list, because the
            // targets are not at fault.
            if (self.BusyList.Contains(role.ActorId))
            {
                error = ErrType.Battle_Exists_Mine;
            }
            else if (self.BusyList.Contains(actorId))
            {
                forMatch = true;
                error = ErrType.Battle_Exists_Other;
            }
            else
            {
                var (atkRegion, atkScore) = self.GetPlayerData(role.Guid);
                // A target must be strictly above the attacker. Example: an attacker at (2, 40)
                // may pick (2, 41) or any slot in region 3, but not (2, 40) or (1, 5).
                if (atkRegion > region || (atkRegion == region && atkScore >= score))
                {
                    forMatch = true;
                    error = ErrType.CastlePeak_Data_Error;
                }
                else if (region > CastlePeakRegion.First)
                {
                    var defender = self.Data.GetMember(region, score);
                    if (defender == null && !CastlePeakConfig.IsRobot(actorId))
                    {
                        forMatch = true;
                        error = ErrType.CastlePeak_Data_Error;
                    }
                    else if (defender != null
                        && defender.ActorId != actorId) // 行列发生了更换
                    {
                        forMatch = true;
                        error = ErrType.CastlePeak_Data_Error;
                    }
                }
            }
            return (error, forMatch);
        }
        #endregion
        //////////////////////////////////////////////////////////
        #region 匹配客户端
        public static async ETTask<DData> CMD_CASTLEPEAK_GET_LIST(this CastlePeakComponent self,
            Role role, DData args)
        {
            // The list comes from the client-chosen region, not the role's own one. In the first
            // region it is always five slots, 5 down to 1, as robots, with the role itself in its
            // slot when it holds a score there.
            int region = args.QueryInt(DK.CastlePeak.Region);
            var members = self.Data.Members;
            List<CastlePeakRole> results = null;
            if (region <= CastlePeakRegion.First)
            {
                results = new List<CastlePeakRole>(5);
                var (memberRegion, memberScore) = self.GetPlayerData(role.Guid);
                // The loop runs from 5 down to 1 whatever the configured first-region max is.
                if (memberRegion <= CastlePeakRegion.First && memberScore > 0)
                {
                    for (int i = 5; i > 0; i--)
                    {
                        if (i == memberScore) //自己
                        {
                            var me = members.GetMember(role.Guid);
                            if (me != null)
                            {
                                results.Add(me.CreatePlayer());
                                continue;
                            }
                        }
                        results.Add(CreateRobot(CastlePeakRegion.First, i));
                    }
                }
                else
                {
                    for (int i = 5; i > 0; i--)
                    {
                        results.Add(CreateRobot(CastlePeakRegion.First, i));
                    }
                }
            }
            else if (region <= CastlePeakRegion.Last)
            {
                var regionMembers = members.GetMembers(region);
                if (regionMembers != null && regionMembers.Count > 0)
                {
                    // 最多50,读取前50名数据
                    int count = Math.Min(regionMembers.Count, 50);
                    // SortScores is a scratch list owned by Members and shared between calls. It
                    // is cleared and refilled here, and nothing is awaited between filling and
                    // reading it.
                    var scores = members.SortScores;
                    scores.Clear();
                    scores.AddRange(regionMembers.Keys);
                    // Scores are sorted in descending order, so the first count entries are the
                    // region's highest slots.
                    scores.SortQ((lhs, rhs) => rhs - lhs);
                    results = new List<CastlePeakRole>(count);
                    for (int i = 0; i < count; i++)
                    {
                        results.Add(regionMembers[scores[i]].CreatePlayer());
                    }
                }
                else
                {
                    // 如果没有玩家就生成机器人数据 只生成5个
                    int maxScore = CastlePeakDataConfigCategory.Instance.GetMaxNum(region);
                    results = new List<CastlePeakRole>(5);
                    for (int i = 0; i < 5; i++)
                    {
                        // The five robots take the region's top five slots. Example: a max of 100
                        // gives 100, 99, 98, 97 and 96.
                        results.Add(CreateRobot(region, maxScore - i));
                    }
                }
            }
            // A region above Last leaves results null, and the reply carries a null list.
            await ResolveAsync(self, results);
            return new DData(DK.Role.List, results);
        }
        /// <summary>
        /// Builds three top entries for each ladder region, plus the god region's list from the
        /// zone. Keys come from ParamKey.GetParam(region).
        /// </summary>
        public static async ETTask<DData> CMD_CASTLEPEAK_GET_TOPLIST(this CastlePeakComponent self, Role role, DData args)
        {
            var result = new DData();
            var members = self.Data.Members;
            var (memberRegion, memberScore) = self.GetPlayerData(role.Guid);

            #region 设置第一区域的列表
            {
                var topRoles = new RoleModelInfo[3];
                for (int i = 0; i < 3; i++)
                {
                    // The first region's top three are always slots 5, 4 and 3. The role itself is
                    // shown, from its own in-memory data, when it holds one of them.
                    int localScore = 5 - i;
                    if (localScore == memberScore && memberRegion == CastlePeakRegion.First)
                    {
                        var member = members.GetMember(role.Guid);
                        if (member != null)
                        {
                            topRoles[i] = new RoleModelInfo
                            {
                                ActorId = role.ActorId,
                                Model = role.Icon,
                                Name = role.Name
                            };
                            continue;
                        }
                    }
                    topRoles[i] = new RoleModelInfo
                    {
                        ActorId = CastlePeakConfig.BuildScore(CastlePeakRegion.First, localScore)
                    };
                }
                result.Set(ParamKey.GetParam(CastlePeakRegion.First), topRoles);
            }
            #endregion
            #region 设置实时分数段的前三名
            for (int region = CastlePeakRegion.Second;
                region <= CastlePeakRegion.Last; region++)
            {
                var topRoles = new RoleModelInfo[3];
                // Entries run from the region's max score down by three. An empty slot gets a
                // robot id, so each region always yields three entries.
                int maxReachScore = CastlePeakDataConfigCategory.Instance.GetMaxNum(region);
                for (int i = 0; i < 3; i++)
                {
                    int score = maxReachScore - i;
                    var member = members.GetMember(region, score);
                    if (member != null)
                    {
                        topRoles[i] = new RoleModelInfo
                        {
                            ActorId = member.ActorId,
                            Guid = member.Guid
                        };
                    }
                    else
                    {
                        topRoles[i] = new RoleModelInfo
                        {
                            ActorId = CastlePeakConfig.BuildScore(region, score)
                        };
                    }                    
                }
                // Resolution is awaited once per region, inside the loop.
                await Api.Figure.ResolveAsync(topRoles);
                result.Set(ParamKey.GetParam(region), topRoles);
            }
            #endregion
            // The god region's list comes from the zone for the current god loop (GetGodVersion).
            var response = await Api.Zone.SendZone(self.GetGodVersion(), (ushort)ZMI.GodRegionGetList
                , DData.Empty);
            result.Set(ParamKey.GetParam(CastlePeakRegion.GodRegion), response.Query(DK.CastlePeak.List));
            return result;
        }

        /// <summary>
        /// Refreshes the opponent list on demand. The unlock check comes before the season check.
        /// </summary>
        public static async ETTask<DData> CMD_CASTLEPEAK_MATCH(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!role.IsUnlock(UnlockType.CastlePeak))
            {
                // A role that has not unlocked the feature gets an error response before anything
                // else runs.
                return CommonError(string.Empty);
            }
            if (!self.InSeason())
            {
                return CommonError(ErrType.CastlePeak_No_Time);
            }
            var results = await self.Match(role);
            return new DData(DK.Role.List, results);
        }
        #endregion
        //////////////////////////////////////////////////////////
        #region 挑战
        public static async ETTask<DData> CMD_CASTLEPEAK_LOAD_OPPONENT(this CastlePeakComponent self,
            Role role, DData args)
        {
            // First half of a ladder challenge. It only checks that a paid battle is affordable;
            // nothing is spent until STARTBATTLE.
            if (!self.InSeason())
            {
                return CommonError(ErrType.CastlePeak_No_Time);
            }
            // Cost is checked only when the free battles are used up.
            if (role.CastlePeakInfo.BattleCount >= role.CastlePeakInfo.GetMaxFreeBattleTimes()
                && !role.CheckDiamond(DiamondCost.CastlePeakBattle))
            {
                return CommonError(ErrType.NotEnough_Diamond);
            }
            long actorId = args.QueryLong(DK.CastlePeak.ActorId);
            int region = args.QueryInt(DK.CastlePeak.Region);
            int score = args.QueryInt(DK.CastlePeak.Score);
            // 数据不对 n榜 第分数
            int maxRegionScore = CastlePeakDataConfigCategory.Instance.GetMaxNum(region);
            // The client's slot must lie within 1..max of a region the config gives a positive max
            // for, and at or below Last. Example: with max 100, a score of 101 or 0 is rejected.
            if (maxRegionScore <= 0 || score > maxRegionScore || score <= 0 || region > CastlePeakRegion.Last)
            {
                return CommonError(ErrType.Data_Error);
            }
            var (error, forMatch) = self.CheckMatchRole(role,
                actorId, region, score);
            // On a stale target the error also carries a fresh Match, so the client can retry
            // without another request.
            if (error != null)
            {
                var result = CommonError(error);
                if (forMatch)
                {
                    var roles = await self.Match(role);
                    result.Set(DK.Role.List, roles);
                }
                return result;
            }
            bool isRobot = CastlePeakConfig.IsRobot(actorId);
            DData enemyTeam = null;
            if (!isRobot)
            {
                enemyTeam = await SingleComponent<PlayerComponent>.Instance
                    .GetPlayerTeam(actorId, TeamType.CountryPvpDefense);
            }
            else
            {
                // A robot's team is taken from config for the exact region and score it was
                // offered at.
                enemyTeam = CastlePeakRobotConfigCategory.Instance.GetBattleData(region, score);
            }
            if (enemyTeam == null)
            {
                return CommonError(ErrType.Battle_Load_Enemy_Fail);
            }
            long seed = IdGenerater.GenerateId();
            // The stored team is tagged with the target and its slot. STARTBATTLE reads these tags
            // back, so both sides must use the same keys.
            enemyTeam.SetLong(DK.CastlePeak.Actor, actorId);
            enemyTeam.SetBoolean(DK.CastlePeak.IsRobot, isRobot);
            enemyTeam.SetInt("CastlePeakRegion", region);
            enemyTeam.SetInt(DK.CastlePeak.Rank, score);
            // Stored under BattleType.CastlePeak with a new seed. A later load replaces the
            // pending opponent, and STARTBATTLE reads it back.
            role.Player.AddBattle(BattleType.CastlePeak, seed, enemyTeam);
            if (isRobot)
            {
                // Only the seed goes back for a robot. A player target also sends its team.
                return new DData(DK.Battle.Seed, seed);
            }
            else
            {
                return new DData(2)
                {
                    { DK.Battle.Seed, seed },
                    { DK.Battle.Opponent, enemyTeam }
                };
            }
        }
        public static async ETTask<DData> CMD_CASTLEPEAK_STARTBATTLE(this CastlePeakComponent self,
            Role role, DData args)
        {
            // Second half of a ladder challenge. It checks again, fights, then applies and records
            // the result.
            if (!self.InSeason())
            {
                return CommonError(ErrType.CastlePeak_No_Time);
            }
            int diamond = 0;
            // Clamped at zero. Example: 3 free battles and a BattleCount of 5 give 0, so a diamond
            // battle is required.
            int freeTimes = Math.Max(0, role.CastlePeakInfo.GetMaxFreeBattleTimes()
               - role.CastlePeakInfo.BattleCount);
            if (freeTimes <= 0)
            {
                diamond = DiamondCost.CastlePeakBattle;
                if (!role.CheckDiamond(diamond))
                {
                    return CommonError(ErrType.NotEnough_Diamond);
                }
            }
            BattleType battleType = BattleType.CastlePeak;
            var enemyTeam = role.Player.GetBattleEnemy(battleType);
            // Without a prior LOAD_OPPONENT, or after its stored battle was removed, there is
            // nothing to fight.
            if (enemyTeam == null)
            {
                return CommonError(ErrType.Battle_Data_Expired);
            }
            long actorId = enemyTeam.QueryLong(DK.CastlePeak.Actor);
            int defRegion = enemyTeam.QueryInt("CastlePeakRegion");
            int defScore = enemyTeam.QueryInt(DK.CastlePeak.Rank);
            int maxRegionScore = CastlePeakDataConfigCategory.Instance.GetMaxNum(defRegion);
            // Repeats LOAD_OPPONENT's slot bounds on the values stored in the team.
            if (maxRegionScore <= 0 || defScore > maxRegionScore || defScore <= 0 || defRegion > CastlePeakRegion.Last)
            {
                return CommonError(ErrType.Data_Error);
            }
            // Checked again because the ladder may have changed between loading and starting.
            var (error, forMatch) = self.CheckMatchRole(role, actorId,
                defRegion, defScore);
            if (error != null)
            {
                var result = CommonError(error);
                if (forMatch)
                {
                    var roles = await self.Match(role);
                    result.Set(DK.Role.List, roles);
                }
                return result;
            }
            // The two slot tags are stripped from the stored team once they have been read.
            enemyTeam.Remove("CastlePeakRegion");
            enemyTeam.Remove(DK.CastlePeak.Rank);
            long seed = role.Player.GetBattleSeed(battleType);
            var atkTeam = role.Player.GetTeamDb(TeamType.CountryPvpDefense);
            #region 开始战斗
            // The attacker's slot before the battle. These values go into the Battle record, the
            // logs and the reply.
            var member = self.GetPlayerData(role.Guid);
            int atkRegion = member.Region;
            int atkScore = member.Score;
            long atkPower = atkTeam.QueryData(DK.CastlePeak.Team).QueryLong("Power");
            long defPower = enemyTeam.QueryData(DK.CastlePeak.Team).QueryLong("Power");
            CastlePeakBattle battle = new CastlePeakBattle
            {
                Id = IdGenerater.GenerateId(),
                Attacker = role.ActorId,
                AtkRegion = atkRegion,
                AtkScore = atkScore,
                AtkPower = atkPower,
                AtkName = role.Name,
                IsRobot = CastlePeakConfig.IsRobot(actorId),
                Defender = actorId,
                DefRegion = defRegion,
                DefScore = defScore,
                DefPower = defPower,
                DefName = CastlePeakConfig.IsRobot(actorId) ? BattleHelper.GetRobotName(actorId) : enemyTeam.QueryString("Name")
            };
            // Marks both sides busy for the length of the query. Every exit below goes through
            // RemoveBattle.
            self.AddBattle(battle);
            args.Set(DK.Role.Team, atkTeam);
            var response = await BattleHelper.QueryBattle(battleType,
                role.Player, args, BattleCheckKind.Battle);
            // The stored opponent is dropped whatever the outcome, so each LOAD_OPPONENT allows
            // one start.
            role.Player.RemoveBattle(battleType);
            if (!response.IsSuccess())
            {
                // A failed query undoes the busy marks and returns the battle response unchanged,
                // with nothing charged.
                self.RemoveBattle(battle);
                return response;
            }
            // False means the battle was removed by id during the query. The result is then
            // dropped without charging or changing the ladder.
            if (!self.RemoveBattle(battle))
            {
                return CommonError(ErrType.Battle_Data_Expired);
            }
            #endregion

            var battleLog = response.QueryData(DK.Role.LogDB);
            var resultDb = response.QueryData(DK.Role.ResultDb);
            bool isWin = battleLog.QueryBoolean(DK.Battle.IsWin);
            battle.IsWin = isWin;
            // Diamonds are charged only after a battle that went through.
            if (diamond > 0)
            {
                role.UseDiamond(diamond, DiamondCostType.CastlePeak);
            }
            // Only losses use a battle count, so a win costs no attempt.
            if (!isWin)
            {
                role.CastlePeakInfo.BattleCount++;
            }

            #region 成功进入
            // BalanceBattle applies the ladder change. Its return value, the attacker's rank after
            // the battle, is recorded in both battle reports.
            int rank = self.BalanceBattle(role, battle);

            // 战斗录像战报
            var block = BattleResult.GetCastlePeakBattleResult(battle);
            battleLog.Set("CastlePeak", block);
            // 加入战报记录
            SendRecord(role.Guid, battle.DefName, rank, DateMgr.Game.Now,
                isWin, battle.Defender.UID(), battleLog, battle.IsRobot, false);
            if (!battle.IsRobot)
            {
                // The defender's report uses the opposite outcome and the last flag true. Robots
                // get no report.
                SendRecord(battle.Defender.UID(), battle.AtkName, rank, DateMgr.Game.Now,
                // 进攻方反着放
                !isWin, role.Guid, battleLog, false, true);
            }
            // Ranks are derived from the slots read before the battle, so they show the positions
            // the two sides held then.
            int atkRank = CastlePeakDataConfigCategory.Instance.GetRankByScore(atkRegion, atkScore);
            int defRank = CastlePeakDataConfigCategory.Instance.GetRankByScore(defRegion, defScore);
            // 日志
            var before = new DData
            {
                { "lineup_power", defPower },
                { DK.CastlePeak.AreaBF, defRegion.ToString() },
                { DK.CastlePeak.RankBF, defRank },
                { DK.CastlePeak.ScoreBF, defScore }
            };
            var previous = new DData
            {
                { DK.CastlePeak.AreaNow, isWin? atkRegion.ToString() : defRegion.ToString() },
                { DK.CastlePeak.RankNow, isWin ? atkRank : defRank },
                { DK.CastlePeak.ScoreNow, isWin ? atkScore : defScore }
            };
            DA.LogCastlePeakBattle(role.Player, (int)BattleLogType.Normal, (int)BattlePvpType.Local,
                seed.UID(), actorId.UID(), atkPower, defPower, 
                diamond, isWin, atkRegion.ToString(), isWin ? defRegion.ToString() : atkRegion.ToString(),
                atkRank, isWin ? defRank : atkRank, atkScore, isWin ? defScore : atkScore, freeTimes);
            role.AddTaskRecord(TaskType.CastlePeakCount);
            #endregion
            // CastlePeakRegion and Rank carry the attacker's slot from before BalanceBattle, not
            // the new one.
            return new DData(5)
            {
                {DK.Role.Result, block },
                {DK.Role.Bonus, role.ExportBonus() },
                { DK.Role.ResultDb, resultDb },
                { "CastlePeakRegion", atkRegion },
                { DK.CastlePeak.Rank, atkScore }
            };
        }
        #endregion
        //////////////////////////////////////////////////////////
        #region 神域战
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool InGodSeason(this CastlePeakComponent self)
        {
            // God-region commands use this as their season gate, based on the weekly god timer's
            // node state.
            return ZoneGodState.InSeason(self.GodTimer.State);
        }
        public static void NotifyGodRank(this CastlePeakComponent self,
            Role role, long time, int rank)
        {
            // Only a message stamped with the current god loop's start time is applied. Ranks from
            // any other loop are dropped.
            if (self.GodTimer.StartTime == time)
            {
                // 只需要更新名次,下一次刷新时会同步最高名次
                // 刷新之后的名次变化则会根据区域的时间进行更新
                role.CastlePeakInfo.GodRank = rank;
            }
        }
        public static void SyncGod(this CastlePeakComponent self, Role role)
        {
            // The role's GodCookie is compared with the god timer's loop count. A mismatch starts
            // a reload that runs on its own without being awaited.
            if (self.GodTimer.Loops != role.CastlePeakInfo.GodCookie)
            {
                self.LoadZoneGodAsync(role).Coroutine();
            }
        }
        private static async ETVoid LoadZoneGodAsync(
            this CastlePeakComponent self, Role role)
        {
            // The request carries the current loop count as cookie, and the zone is chosen by the
            // current god loop start.
            DData args = new DData(3)
            {
                { DK.CastlePeak.Cookie, self.GodTimer.Loops },
                { DK.Plaza.ActorId, role.ActorId }
            };
            // 玩家数据过期了 从区加载
            var result = await Api.Zone.SendZone(self.GetGodVersion(),
                (ushort)ZMI.GodRegionGetData, args);
            if (result.IsSuccess())
            {
                var gameConfig = App.GameServerConfig;
                // While merging, if the merged server is reported as ending its work for these
                // host and current versions, its answer is used in place of the first one, but
                // only when it succeeds.
                if (gameConfig.IsMerging && gameConfig.MergedServer
                    .EndOfWorking(self.GetGodHostVersion(), self.GetGodVersion()))
                {
                    var endRequest = await Api.Zone.SendZone(gameConfig.MergedServer,
                        (ushort)ZMI.GodRegionGetData, args);
                    if (endRequest.IsSuccess())
                    {
                        result.Copy(endRequest);
                    }
                }
                // The result is applied through the player's SendAction, not directly from this
                // async flow.
                role.Player.SendAction(r =>
                {
                    RefreshZoneGod(self, r, result);
                });
            }
        }
        public static void RefreshZoneGod(this CastlePeakComponent self,
            Role role, DData args)
        {
            // A cookie of 0 or less is ignored, and so is a cookie equal to the stored one. The
            // data is therefore applied at most once per cookie.
            int cookie = args.QueryInt(DK.CastlePeak.Cookie);
            if (cookie <= 0) { return; }
            var peakInfo = role.CastlePeakInfo;
            if (cookie == peakInfo.GodCookie) { return; }
            int rank = args.QueryInt(DK.Role.Rank);
            peakInfo.GodCookie = cookie;
            peakInfo.GodRank = rank;
            peakInfo.GodHost = args.QueryInt(DK.CastlePeak.Host);
            if (rank > 0)
            {
                // MaxGodScore only ever rises. Example: a stored max above the new rank's
                // BuildScore value is kept.
                int maxReachScore = ZoneGodConfig.GetRankScore(rank);
                int maxScore = CastlePeakConfig.BuildScore(CastlePeakRegion.GodRegion, maxReachScore);
                if (peakInfo.MaxGodScore < maxScore)
                {
                    peakInfo.MaxGodScore = maxScore;
                }
            }
        }
        public static ETTask<DData> CMD_GODREGION_GET_ALL(this CastlePeakComponent self,
            Role role, DData args)
        {
            // Passes straight through with no season check, for the current god loop.
            return Api.Zone.SendZone(self.GetGodVersion(), (ushort)ZMI.GodRegionGetAll, DData.Empty);
        }
        public static async ETTask<DData> CMD_GODREGION_LOAD_ENEMY(this CastlePeakComponent self,
            Role role, DData args)
        {
            // First half of a god-region challenge, shaped like LOAD_OPPONENT. It checks cost but
            // spends nothing.
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            var peakInfo = role.CastlePeakInfo;
            if (!peakInfo.CheckGodQualification())
            {
                return CommonError(ErrType.GodRegion_No_Join);
            }
            // Once free battles are used up, a cost of zero or less counts as a data error, not as
            // a free battle.
            if (peakInfo.GodBattleCount >= peakInfo.GetGodFreeBattle())
            {
                int diamond = peakInfo.GetGodBattleDiamond();
                if (diamond <= 0)
                {
                    return CommonError(ErrType.Data_Error);
                }
                if (!role.CheckDiamond(diamond))
                {
                    return CommonError(ErrType.NotEnough_Diamond);
                }
            }
            int rank = args.QueryInt(DK.Role.Rank);
            long actorId = args.QueryLong(DK.CastlePeak.ActorId);
            // A role cannot target itself, and the rank must lie in 1..ZoneGodConfig.FirstRank.
            if (actorId == role.ActorId || rank <= 0
                || rank > ZoneGodConfig.FirstRank)
            {
                return CommonError(ErrType.Data_Error);
            }
            bool isRobot = CastlePeakConfig.IsRobot(actorId);
            DData enemyTeam = null;
            if (isRobot)
            {
                // A robot team is found by turning the rank into a god-region score, then reading
                // robot config for that score.
                int score = CastlePeakDataConfigCategory.Instance
                    .GetScoreByRank(CastlePeakRegion.GodRegion, rank);
                enemyTeam = CastlePeakRobotConfigCategory.Instance
                    .GetBattleData(CastlePeakRegion.GodRegion, score);
            }
            else
            {
                enemyTeam = await Api.Player.GetTeamAsync(actorId,
                    TeamType.CountryPvpDefense);
            }
            if (enemyTeam == null)
            {
                return CommonError(ErrType.Battle_Load_Enemy_Fail);
            }
            enemyTeam.SetLong(DK.CastlePeak.Actor, actorId);
            enemyTeam.SetBoolean(DK.CastlePeak.IsRobot, isRobot);
            long seed = IdGenerater.GenerateId();
            // Stored under BattleType.GodRegion, separate from any pending ladder battle.
            role.Player.AddBattle(BattleType.GodRegion, seed, enemyTeam);
            if (isRobot)
            {
                return new DData(DK.Battle.Seed, seed);
            }
            else
            {
                return new DData(2)
                {
                    { DK.Battle.Seed, seed },
                    { DK.Battle.Opponent, enemyTeam }
                };
            }
        }
        public static async ETTask<DData> CMD_GODREGION_BATTLE_SETTLE(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            // The client sends the defender's rank before the battle. It is checked against the
            // same range as in LOAD_ENEMY.
            int preDefRank = args.QueryInt(DK.Role.Rank);
            if (preDefRank <= 0 || preDefRank > ZoneGodConfig.FirstRank)
            {
                return CommonError(ErrType.Data_Error);
            }
            var peakInfo = role.CastlePeakInfo;
            if (!peakInfo.CheckGodQualification())
            {
                return CommonError(ErrType.GodRegion_No_Join);
            }
            // 前置挑战需要钻石
            int diamond = 0;
            // Same clamped free-battle count and positive-cost rule as in LOAD_ENEMY, checked
            // again at settle time.
            int freeTimes = Math.Max(0, peakInfo.GetGodFreeBattle()
                - peakInfo.GodBattleCount);
            if (freeTimes <= 0)
            {
                diamond = peakInfo.GetGodBattleDiamond();
                if (diamond <= 0)
                {
                    return CommonError(ErrType.Data_Error);
                }
                if (!role.CheckDiamond(diamond))
                {
                    return CommonError(ErrType.NotEnough_Diamond);
                }
            }
            BattleType battleType = BattleType.GodRegion;
            long seed = role.Player.GetBattleSeed(battleType);
            var enemyTeam = role.Player.GetBattleEnemy(battleType);
            if (enemyTeam == null)
            {
                return CommonError(ErrType.Battle_Data_Expired);
            }
            long defender = enemyTeam.QueryLong(DK.CastlePeak.Actor);
            long defPower = enemyTeam.QueryData(DK.CastlePeak.Team).QueryLong("Power");
            long atkPower = role.Figure.PvpPower;
            // The Begin request names both sides and the expected defender rank. The zone's reply
            // gives a battle id and the attacker's rank before the battle.
            DData request = new DData(7)
            {
                {DK.CastlePeak.LeftActId, role.ActorId},
                { DK.CastlePeak.LeftName, role.Name },
                { DK.CastlePeak.LeftPower, atkPower },
                { DK.CastlePeak.RightActId , defender },
                { DK.Role.Rank, preDefRank },
                { DK.CastlePeak.RightName, enemyTeam.Query("Name")},
                { DK.CastlePeak.RightPower, defPower }
            };
            // 发起战斗
            var response = await Api.Zone.SendZone(self.GetGodVersion(), (ushort)ZMI.GodRegionBegin,
                request);
            // If Begin fails, the zone's response is returned as is and the stored opponent stays
            // in place.
            if (!response.IsSuccess())
            {
                return response;
            }
            long battleId = response.QueryLong(DK.Zone.BattleId);
            int preAtkRank = response.QueryInt(DK.Role.Rank);

            #region 执行战斗
            var atkTeam = role.Player.GetTeamDb(TeamType.CountryPvpDefense);
            args.Set(DK.Role.Team, atkTeam);
            var result = await BattleHelper.QueryBattle(battleType,
                role.Player, args, BattleCheckKind.Battle);
            // 客户端未领取的数据移除
            role.Player.RemoveBattle(battleType);
            // A failed local battle sends GodRegionClean for the battle id without waiting for a
            // reply, then returns the battle error.
            if (!result.IsSuccess())
            {
                // 补偿所有协助玩家
                Api.Zone.PostZone(self.GetGodVersion(), (ushort)ZMI.GodRegionClean,
                    new DData(1) { { DK.Zone.BattleId, battleId } });
                return result;
            }
            #endregion

            #region 结算战斗

            // 战斗日志
            var battleLog = result.QueryData(DK.Role.LogDB);
            var resultDb = result.QueryData(DK.Role.ResultDb);
            bool isWin = battleLog.QueryBoolean(DK.Battle.IsWin);
            // 服务器结算 
            request.Clear();
            request.Set(DK.Zone.BattleId, battleId);
            // 输赢
            request.Set(DK.CastlePeak.IsWin, isWin);
            // 战报
            request.Set(DK.Role.Record, battleLog);
            request.Set(DK.CastlePeak.LDist, role.Figure.DistId);
            request.Set(DK.CastlePeak.RDist, enemyTeam.QueryInt(DK.Role.Dist));
            response = await Api.Zone.SendZone(self.GetGodVersion(), (ushort)ZMI.GodRegionFinish,
                request);
            // If Finish fails, nothing is charged and no count changes.
            if (!response.IsSuccess())
            {
                return response;
            }
            // 扣除钻石
            if (!isWin)
            {
                peakInfo.GodBattleCount++;
            }
            if (diamond > 0)
            {
                role.UseDiamond(diamond, DiamondCostType.GodRegion);
                peakInfo.GodBuyBattle++;
            }
            // 易主时有
            int godRank = response.QueryInt(DK.CastlePeak.LeftRank);
            int enemyRank = response.QueryInt(DK.CastlePeak.RightRank);
            // Only a win updates the stored god rank and can raise MaxGodScore, in the same way as
            // RefreshZoneGod.
            if (isWin)
            {
                peakInfo.GodRank = godRank;
                int godScore = ZoneGodConfig.GetRankScore(godRank);
                int maxScore = CastlePeakConfig.BuildScore(
                    CastlePeakRegion.GodRegion, godScore);
                if (maxScore > peakInfo.MaxGodScore)
                {
                    peakInfo.MaxGodScore = maxScore;
                }
            }

            #region 日志
            var before = new DData
            {
                { "lineup_power", defPower },
                { DK.CastlePeak.AreaBF, "7" },
                { DK.CastlePeak.RankBF, preDefRank },
                { DK.CastlePeak.ScoreBF, ZoneGodConfig.GetRankScore(preDefRank) }
            };
            var previous = new DData
            {
                { DK.CastlePeak.AreaNow, "7" },
                { DK.CastlePeak.RankNow, enemyRank },
                { DK.CastlePeak.ScoreNow, ZoneGodConfig.GetRankScore(enemyRank) }
            };
            // Rank and score after the battle are the new rank on a win, otherwise the zone's
            // pre-battle rank for the attacker.
            DA.LogCastlePeakBattle(role.Player, (int)BattleLogType.Normal, (int)BattlePvpType.Cross,
                seed.UID(), defender.UID(), atkPower, defPower,
                diamond, isWin, "7", "7",
                preAtkRank, isWin ? godRank : preAtkRank, ZoneGodConfig.GetRankScore(preAtkRank), ZoneGodConfig.GetRankScore(isWin ? godRank : preAtkRank), freeTimes);
            #endregion
            // 再返回
            return new DData(2)
            {
                { DK.Role.ResultDb, resultDb },
                { DK.Role.Result, response.Query(DK.Role.Result) }
            };
            #endregion
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static long GetGodVersion(this CastlePeakComponent self)
        {
            // The current god loop's start time is the version that picks the zone season for
            // battles and lists.
            return self.GodTimer.StartTime;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static long GetGodHostVersion(this CastlePeakComponent self)
        {
            // The previous loop's time selects the season whose results decide the host. Show,
            // host and reward calls use it.
            return self.GodTimer.PrevLoopsTime;
        }
        /// <summary>
        /// 获取区服主展示
        /// </summary>
        /// <param name="self"></param>
        /// <param name="role"></param>
        /// <param name="args"></param>
        /// <returns>
        /// List --- 榜单
        /// Guild --- 行会Id
        /// Member --- 行会成员
        /// </returns>
        public static async ETTask<DData> CMD_GODREGION_GET_SHOW_DATA(this CastlePeakComponent self,
            Role role, DData args)
        {
            // Forwarded for the previous loop with the caller's actor id. The zone reply is
            // returned unchanged.
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionGetShowData
                , new DData(DK.Plaza.ActorId, role.ActorId));
        }
        /// <summary>
        /// 区服主和他的帮手
        /// </summary>
        /// <param name="self"></param>
        /// <param name="role"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async ETTask<DData> CMD_GODREGION_HOST_DATA(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            // With no host this returns plain success, not an error as the host actions below do.
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return Success;
            }
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionGetHostData
                , new DData(DK.Plaza.ActorId, role.ActorId));
        }
        /// <summary>
        /// 区服主和他的帮手(合服)
        /// </summary>
        /// <param name="self"></param>
        /// <param name="role"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async ETTask<DData> CMD_GODREGION_HOST_ALL_DATA(this CastlePeakComponent self,
    Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            // Same rule as HOST_DATA: no host means an empty success.
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return Success;
            }
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionGetAllHostData
                , new DData(DK.Plaza.ActorId, role.ActorId));
        }
        public static async ETTask<DData> CMD_GODREGION_TO_GUARD(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            // The actor id is written over whatever the client sent, and the role's VIP bonus is
            // added before forwarding.
            args.Set(DK.Plaza.ActorId, role.ActorId);
            args.Set(DK.Skill.Add, role.CastlePeakInfo.GetVipAddition());
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionToGuard
                , args);
        }
        public static async ETTask<DData> CMD_GODREGION_REQUEST_GRAYER(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            // Adds the caller's identity, level and VIP bonus to the client's args.
            args.Set(DK.Plaza.ActorId, role.ActorId);
            args.Set(DK.Role.Level, role.Level);
            args.Set(DK.CastlePeak.Add, role.CastlePeakInfo.GetVipAddition());
            string target = args.QueryLong(DK.Role.Target).UID();
            // Client-sent friend and legion flags are removed first, so only flags this server
            // computes reach the zone.
            args.Remove(DK.Friend.IsFriend);
            args.Remove(DK.Legion.IsMember);
            if (role.IsFriend(target))
            {
                args.Set(DK.Friend.IsFriend, true);
            }
            if (role.Legion.IsJoin)
            {
                // Legion membership of the target is checked only when the role is in a legion. A
                // missing legion leaves the flag unset.
                var legion = await SingleComponent<LegionComponent>
                    .Instance.GetZoneLegionAsync(role.Legion.Guid);
                if (legion != null && legion.IsMember(target))
                {
                    args.Set(DK.Legion.IsMember, true);
                }
            }
            var result = await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestGrayer
                , args);
            // GodStone and role experience are granted only for positive amounts in a successful
            // reply.
            if (result.IsSuccess())
            {
                int god = result.QueryInt(DK.CastlePeak.G);
                if (god > 0)
                {
                    role.GiveBonus(BonusType.GodStone, god, VirtualConsumeType.GodRegion);
                }
                int exp = result.QueryInt(DK.Role.Exp);
                if (exp > 0)
                {
                    role.GiveBonus(BonusType.RoleExp, exp, VirtualConsumeType.GodRegion);
                }
            }
            return result;
        }
        public static async ETTask<DData> CMD_GODREGION_HOST_REQUEST(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            // Forwards a host-side request for the previous loop, carrying only the caller's actor
            // id.
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionHostRequestGrayer
                , new DData(DK.Plaza.ActorId, role.ActorId));
        }
        public static async ETTask<DData> CMD_GODREGION_HOST_REQUEST_SETTING(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            // Like the other host actions below, it adds the caller's actor id to the client's
            // args and forwards them for the previous loop.
            args.Set(DK.Plaza.ActorId, role.ActorId);
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionHostRequestSetting
                , args);
        }
        public static async ETTask<DData> CMD_GODREGION_REQUEST_GRAYER_ARGEE(this CastlePeakComponent self,
           Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            args.Set(DK.Plaza.ActorId, role.ActorId);
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestGrayerArgee
                , args);
        }
        public static async ETTask<DData> CMD_GODREGION_REQUEST_GRAYER_REFUES(this CastlePeakComponent self,
          Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            args.Set(DK.Plaza.ActorId, role.ActorId);
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestGrayerRefuse
                , args);
        }
        public static async ETTask<DData> CMD_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL(this CastlePeakComponent self,
          Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            args.Set(DK.Plaza.ActorId, role.ActorId);
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestGrayerAndRefuesAll
                , args);
        }
        public static async ETTask<DData> CMD_GODREGION_REQUEST_GRAYER_CANCEL(this CastlePeakComponent self,
          Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            args.Set(DK.Plaza.ActorId, role.ActorId);
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestGrayerCancel
                , args);
        }
        public static async ETTask<DData> CMD_GODREGION_OVER_BLESSING(this CastlePeakComponent self,
            Role role, DData args)
        {
            // Unlike the other host actions, this has no host check.
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            var result = await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestOverBlessing
                , new DData(DK.Plaza.ActorId, role.ActorId));
            if (!result.IsSuccess())
            {
                return result;
            }
            int god = result.QueryInt(DK.CastlePeak.G);
            if (god > 0)
            {
                role.GiveBonus(BonusType.GodStone, god, VirtualConsumeType.GodRegion);
            }
            int exp = result.QueryInt(DK.Role.Exp);
            if (exp > 0)
            {
                role.GiveBonus(BonusType.RoleExp, exp, VirtualConsumeType.GodRegion);
            }

            // The client gets plain success, not the zone's reply, once any rewards have been
            // granted.
            return Success;
        }
        public static async ETTask<DData> CMD_GODREGION_SHOW_HOST_REWARD(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            // Shows the pending host reward without granting it.
            return await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionShowHostReward
                , new DData(DK.Plaza.ActorId, role.ActorId));
        }
        public static async ETTask<DData> CMD_GODREGION_GET_HOST_REWARD(this CastlePeakComponent self,
            Role role, DData args)
        {
            if (!self.InGodSeason())
            {
                return CommonError(ErrType.GodRegion_No_Season);
            }
            if (!GameWorld.I.Zone.HasGodHost)
            {
                return CommonError(ErrType.GodRegion_No_Host);
            }
            var result = await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionRequestReward
              , new DData(DK.Plaza.ActorId, role.ActorId));
            if (!result.IsSuccess())
            {
                return result;
            }
            int god = result.QueryInt(DK.CastlePeak.G);
            int exp = result.QueryInt(DK.Role.Exp);
            // A successful reply with nothing to grant is turned into GodRegion_No_HostReward.
            if (god <= 0 && exp <= 0)
            {
                return CommonError(ErrType.GodRegion_No_HostReward);
            }
            if (god > 0)
            {
                role.GiveBonus(BonusType.GodStone, god, VirtualConsumeType.GodRegion);
            }
            if (exp > 0)
            {
                role.GiveBonus(BonusType.RoleExp, exp, VirtualConsumeType.GodRegion);
            }
            return Success;
        }
        #endregion
        //////////////////////////////////////////////////////////

        /// <summary>
        /// The ladder's day closes at 22:00 with its balance.
        /// </summary>
        public const int DailyBalanceOffset = 22 * 3600;

        /// <summary>
        /// A god season is a week from Monday 00:00; it closes on Sunday at 20:00.
        /// </summary>
        public const int GodBalanceOffset = 6 * 86400 + 20 * 3600;

        /// <summary>
        /// Builds and starts the ladder's daily timer (Normal from the day's start, DailyBalance
        /// at 22:00) and the god region's weekly one (Open from Monday, Balance on Sunday at
        /// 20:00), both counted from the server's opening. The timers they replace are disposed
        /// first, so a reset leaves no old one running.
        /// </summary>
        public static void CreateTimer(this CastlePeakComponent self)
        {
            // Disposes both old timers before building new ones, so Reset never leaves two of
            // either running.
            self.Timer?.Dispose();
            self.GodTimer?.Dispose();
            // Both timers take their handlers as coroutines that are not awaited. A node does not
            // wait for the previous handler to finish.
            self.GodTimer = ChainTimer.Create("ZoneGod")
                .SetTime(DateMgr.Game.GetWeekStartTime(App.OpenTime))
                .AddNode(0, ZoneGodState.Open)
                .AddNode(GodBalanceOffset, ZoneGodState.Balance)
                .SetInterval(1, TimeUnitType.Week)
                .ConfigSkipLoop()
                .ConfigSkipNode()
                .SetHandler(timer => self.OnGodTimer().Coroutine());
            // Daily loops are counted from the day start of the server's opening time.
            self.Timer = ChainTimer.Create(nameof(CastlePeak))
                .SetTime(DateMgr.Game.GetDayStartTime(App.OpenTime))
                .AddNode(0, CastlePeakState.Normal)
                .AddNode(DailyBalanceOffset, CastlePeakState.DailyBalance)
                .SetInterval(1, TimeUnitType.Day)
                .ConfigSkipLoop()
                .ConfigSkipNode()
                .SetHandler(timer => self.RunTimer(timer).Coroutine());
            // The god timer starts first. Each timer's handler calls its own routine when a node
            // is reached.
            self.GodTimer.Start();
            self.Timer.Start();
        }

        /// <summary>
        /// Data is saved after every daily node, which persists the version or state written by
        /// OnTimer.
        /// </summary>
        private static async ETVoid RunTimer(this CastlePeakComponent self, ChainTimer timer)
        {
            await self.OnTimer(timer);
            self.Data.Save();
        }

        /// <summary>
        /// At each god-region node this server learns whether the season before left a host: the
        /// zone names it from that season's ranks.
        /// </summary>
        private static async ETVoid OnGodTimer(this CastlePeakComponent self)
        {
            // The previous loop's host data is asked for with an empty request.
            DData host = await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionGetHostData, DData.Empty);
            // A failed request or a host of zero clears HasGodHost. The host-only commands then
            // answer without a host.
            GameWorld.I.Zone.HasGodHost = host.IsSuccess() && host.QueryLong(DK.CastlePeak.Host) > 0;
        }

        /// <summary>
        /// Applies a fought challenge to the ladder. A winner takes the defender's slot; a member
        /// that held it takes the winner's old slot (off the ladder when the winner was not on
        /// it), and a robot's slot is simply taken. Both sides' new slots go to the rank board
        /// that the daily balance settles, and the roles in memory are synced. Gives the
        /// attacker's ladder rank after the battle.
        /// </summary>
        public static int BalanceBattle(this CastlePeakComponent self, Role role, CastlePeakBattle battle)
        {
            // Example: an attacker at (2, 40) beats a member holding (2, 45). The attacker moves
            // to (2, 45) and the member to (2, 40).
            CastlePeakMembers members = self.Data.Members;
            if (battle.IsWin)
            {
                // A winner not yet on the ladder gets a new member entry with its guid and actor
                // id.
                CastlePeakMember attacker = members.GetMember(role.Guid)
                    ?? new CastlePeakMember { Guid = role.Guid, ActorId = role.ActorId };
                CastlePeakMember defender = battle.IsRobot ? null : members.GetMember(battle.DefRegion, battle.DefScore);
                // The slot's member is swapped only if it is still the actor that was fought.
                // Otherwise the winner takes the slot alone.
                if (defender != null && defender.ActorId == battle.Defender)
                {
                    // The defender leaves its slot before the attacker is set there, so the slot
                    // is free for the attacker.
                    members.Remove(defender);
                    members.Set(attacker, battle.DefRegion, battle.DefScore);
                    members.Set(defender, battle.AtkRegion, battle.AtkScore);
                    InsertRank(defender, battle.AtkRegion, battle.AtkScore);
                    // Only a defender whose role is in memory is synced now. Others keep the
                    // ladder value until their next Sync.
                    Role defenderRole = SingleComponent<PlayerComponent>.Instance.Get(defender.ActorId)?.Role;
                    if (defenderRole != null)
                    {
                        self.Sync(defenderRole);
                    }
                }
                else
                {
                    members.Set(attacker, battle.DefRegion, battle.DefScore);
                }
                InsertRank(attacker, battle.DefRegion, battle.DefScore);
                self.Sync(role);
                // A loss changes nothing and skips the save. The rank below then reflects the
                // attacker's unchanged slot.
                self.Data.Save();
            }
            var (region, score) = self.GetPlayerData(role.Guid);
            return CastlePeakDataConfigCategory.Instance.GetRankByScore(region, score);
        }

        private static void InsertRank(CastlePeakMember member, int region, int score)
        {
            // The rank score packs region and score with BuildScore. The insert runs without being
            // awaited.
            Api.Rank.InsertAsync(RankType.CastlePeak, 0, 0, member.Guid, CastlePeakConfig.BuildScore(region, score)).Coroutine();
        }

        /// <summary>
        /// The zone tells a role in memory its new god rank (a challenger took its old one).
        /// </summary>
        public static void MSG_CS2G_GODREGION_RANK(this CastlePeakComponent self, Role role, DData args)
        {
            // A null role is skipped. Time and rank come from the message's "time" and "rank" keys
            // and go to NotifyGodRank.
            if (role != null)
            {
                self.NotifyGodRank(role, args.QueryLong("time"), args.QueryInt("rank"));
            }
        }
    }
}

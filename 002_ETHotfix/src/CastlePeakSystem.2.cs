using ETModel;

namespace ETHotfix
{
    public static partial class CastlePeakSystem
    {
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
            self.Timer?.Dispose();
            self.GodTimer?.Dispose();
            self.GodTimer = ChainTimer.Create("ZoneGod")
                .SetTime(DateMgr.Game.GetWeekStartTime(App.OpenTime))
                .AddNode(0, ZoneGodState.Open)
                .AddNode(GodBalanceOffset, ZoneGodState.Balance)
                .SetInterval(1, TimeUnitType.Week)
                .ConfigSkipLoop()
                .ConfigSkipNode()
                .SetHandler(timer => self.OnGodTimer().Coroutine());
            self.Timer = ChainTimer.Create(nameof(CastlePeak))
                .SetTime(DateMgr.Game.GetDayStartTime(App.OpenTime))
                .AddNode(0, CastlePeakState.Normal)
                .AddNode(DailyBalanceOffset, CastlePeakState.DailyBalance)
                .SetInterval(1, TimeUnitType.Day)
                .ConfigSkipLoop()
                .ConfigSkipNode()
                .SetHandler(timer => self.RunTimer(timer).Coroutine());
            self.GodTimer.Start();
            self.Timer.Start();
        }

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
            DData host = await Api.Zone.SendZone(self.GetGodHostVersion(), (ushort)ZMI.GodRegionGetHostData, DData.Empty);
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
            CastlePeakMembers members = self.Data.Members;
            if (battle.IsWin)
            {
                CastlePeakMember attacker = members.GetMember(role.Guid)
                    ?? new CastlePeakMember { Guid = role.Guid, ActorId = role.ActorId };
                CastlePeakMember defender = battle.IsRobot ? null : members.GetMember(battle.DefRegion, battle.DefScore);
                if (defender != null && defender.ActorId == battle.Defender)
                {
                    members.Remove(defender);
                    members.Set(attacker, battle.DefRegion, battle.DefScore);
                    members.Set(defender, battle.AtkRegion, battle.AtkScore);
                    InsertRank(defender, battle.AtkRegion, battle.AtkScore);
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
                self.Data.Save();
            }
            var (region, score) = self.GetPlayerData(role.Guid);
            return CastlePeakDataConfigCategory.Instance.GetRankByScore(region, score);
        }

        private static void InsertRank(CastlePeakMember member, int region, int score)
        {
            Api.Rank.InsertAsync(RankType.CastlePeak, 0, 0, member.Guid, CastlePeakConfig.BuildScore(region, score)).Coroutine();
        }

        /// <summary>
        /// The zone tells a role in memory its new god rank (a challenger took its old one).
        /// </summary>
        public static void MSG_CS2G_GODREGION_RANK(this CastlePeakComponent self, Role role, DData args)
        {
            if (role != null)
            {
                self.NotifyGodRank(role, args.QueryLong("time"), args.QueryInt("rank"));
            }
        }
    }
}

/*
 * Builds the area god-fall season schedule and answers the service and rank lookups around it.
 * CreateTimer anchors a ChainTimer at GetSeasonStartTime and adds a Begin node at offset 0. It
 * then adds twelve fight-round nodes, each followed by 30 sub-round nodes from AppendTime, and
 * closes with Balance and Finish nodes. StartClient and StartServer both build that same timer,
 * attach a handler and start it. CampRanks pairs each service id with its child rank so that
 * GetRankIdByService can map a service returned by GetService to a rank board.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public class AreaGodFallConfig
    {
        public static readonly int[] AreaGodFallService = { 51, 52, 53, 54, 55, 56, 57, 58, 59, 60 };
        public static readonly int[] AreaGodFallChildRanks = { 2032, 2033, 2034, 2035, 2036, 2037, 2038, 2039, 2040, 2041 };
        /// <summary>
        /// Static field initializers run in textual order, so both arrays above are filled before
        /// BindCampRank reads them; declaring CampRanks above them would leave BindCampRank with
        /// null arrays.
        /// </summary>
        public static readonly Dictionary<int, int> CampRanks = BindCampRank();

        static Dictionary<int, int> BindCampRank()
        {
            var count = AreaGodFallService.Length;
            var result = new Dictionary<int, int>(count);
            for (int i = 0; i < count; i++)
            {
                // Pairs the arrays by index, so service 51 maps to rank 2032 and service 60 maps
                // to 2041. A repeated service id makes Add throw, and a rank array shorter than
                // the service array throws an index error.
                result.Add(AreaGodFallService[i], AreaGodFallChildRanks[i]);
            }

            return result;
        }
        
        public static ChainTimer StartClient(Action<ChainTimer> handler = null)
        {
            var timer = CreateTimer();
            // Differs from StartServer only by SetOffset(90) and ConfigDebug, and here the handler
            // may be left null.
            timer.SetHandler(handler).SetOffset(90).ConfigDebug().ConfigSkipLoop().ConfigSkipNode().Start();
            return timer;
        }

        public static ChainTimer StartServer(Action<ChainTimer> handler)
        {
            var timer = CreateTimer();
            timer.SetHandler(handler).ConfigSkipLoop().ConfigSkipNode().Start();
            return timer;
        }

        public static ChainTimer CreateTimer()
        {
            var timer = ChainTimer.Create("AreaGodFall");
            var start = GetSeasonStartTime();
            // Every AddNode offset below is measured from the season start set here.
            timer.SetTime(start).AddNode(0, AreaGodFallState.Begin);
                
            // AddNode places the round node, and AppendTime then chains that round's 30 sub-round
            // nodes after it, before the next AddNode starts the following round.
            timer.AddNode(122400, AreaGodFallState.Day1Round1);
            AppendTime(timer, AreaGodFallState.Day1Round1);
            
            timer.AddNode(140400, AreaGodFallState.Day1Round2);
            AppendTime(timer, AreaGodFallState.Day1Round2);
            
            timer.AddNode(208800, AreaGodFallState.Day2Round1);
            AppendTime(timer, AreaGodFallState.Day2Round1);
            
            timer.AddNode(226800, AreaGodFallState.Day2Round2);
            AppendTime(timer, AreaGodFallState.Day2Round2);
            
            timer.AddNode(295200, AreaGodFallState.Day3Round1);
            AppendTime(timer, AreaGodFallState.Day3Round1);
            
            timer.AddNode(313200, AreaGodFallState.Day3Round2);
            AppendTime(timer, AreaGodFallState.Day3Round2);
            
            timer.AddNode(381600, AreaGodFallState.Day4Round1);
            AppendTime(timer, AreaGodFallState.Day4Round1);
            
            timer.AddNode(399600, AreaGodFallState.Day4Round2);
            AppendTime(timer, AreaGodFallState.Day4Round2);
            
            timer.AddNode(468000, AreaGodFallState.Day5Round1);
            AppendTime(timer, AreaGodFallState.Day5Round1);
            
            timer.AddNode(486000, AreaGodFallState.Day5Round2);
            AppendTime(timer, AreaGodFallState.Day5Round2);
                
            timer.AddNode(554400, AreaGodFallState.Day6Round1);
            AppendTime(timer, AreaGodFallState.Day6Round1);
            
            timer.AddNode(572400, AreaGodFallState.Day6Round2);
            AppendTime(timer, AreaGodFallState.Day6Round2);
            
            // Balance and Finish are the only nodes after the Day6 rounds, and they carry no
            // sub-round nodes.
            timer.AddNode(594000, AreaGodFallState.Balance);
            timer.AddNode(604800, AreaGodFallState.Finish);
            return timer;
        }

        static void AppendTime(ChainTimer timer, int state)
        {
            // The first appended node uses interval 10 and the other 29 use 300. Each node is
            // tagged state | i, which puts sub-round 1..30 in the low byte; for example Day1Round1
            // | 1 is 0x10101, and AreaGodFallState.GetSubRoundNum turns it back into 1.
            for (int i = 1; i <= 30; i++)
            {
                var interval = i == 1 ? 10 : 300;
                timer.AppendNode(interval, state | i);
            }
        }

        public static bool IsMainRank(int type)
        {
            // 2031 is the main board, and the ten ids in AreaGodFallChildRanks are the child
            // boards.
            return type == 2031;
        }

        public static bool IsChildRank(int type)
        {
            return ListHelper.Contains(AreaGodFallChildRanks, type);
        }

        /// <summary>
        /// Walks the service configs in enumeration order and returns the id of the first config
        /// whose CrossServerMin..CrossServerMax range contains crossId, or 0 when no range matches.
        /// In the first season, meaning fewer than 31 zone days at the season start, a crossId
        /// whose firstId equals that range's min is moved to the previous config. For example, with
        /// configs A (1..10) and B (11..20), crossId 12 and firstId 11 return A's id.
        /// </summary>
        public static int GetService(int crossId, int firstId, World world)
        {
            var time = GetSeasonStartTime();
            var isFirstSeason = world.Zone.GetZoneLastDays(time) < 31;
            var last = 0;
            foreach (var config in GodFallServiceConfigCategory.Instance.Values)
            {
                var min = config.CrossServerMin;
                var max = config.CrossServerMax;
                if (min <= crossId && crossId <= max)
                {
                    if (isFirstSeason && firstId == min && last > 0)
                    {
                        return last;
                    }
                    return config.Id;
                }

                // last holds the id of the config just passed, which the first-season case returns
                // instead of the current one.
                last = config.Id;
            }

            return 0;
        }

        public static int GetRankIdByService(int service)
        {
            if (CampRanks.TryGetValue(service, out var rankId))
            {
                return rankId;
            }
            // An unknown service is logged and falls back to 2032, the first child board.
            Log.Error($"无法正确查找对应服务控制的排行榜{service}");
            return 2032;
        }

        /// <summary>
        /// Rounds the game date to a season anchor. Days 1 to 7 give the 1st of this month, days 8
        /// to 21 give the 15th, and day 22 onward gives the 1st of the next month. For month 12 the
        /// year goes up by one and the month wraps to 1.
        /// </summary>
        public static long GetSeasonStartTime()
        {
            var now = DateMgr.Game.NowDate;
            if (now.Day < 8) // 1号
            {
                return DateMgr.Game.GetTime(new DateTime(now.Year, now.Month, 1));
            }

            if (now.Day >= 8 && now.Day < 22)
            {
                return DateMgr.Game.GetTime(new DateTime(now.Year, now.Month, 15));
            }

            if (now.Day >= 22)
            {
                return DateMgr.Game.GetTime(new DateTime(now.Month < 12 ? now.Year : now.Year + 1,
                    now.Month < 12 ? now.Month + 1 : 1, 1));
            }

            return 0;
        }

        /// <summary>
        /// Uses a different cut from GetSeasonStartTime: days before the 15th give the 1st of this
        /// month, and later days give the 15th.
        /// </summary>
        public static long GetSeasonExpireBonusTime()
        {
            var now = DateMgr.Game.NowDate;
            if (now.Day < 15) // 1号
            {
                return DateMgr.Game.GetTime(new DateTime(now.Year, now.Month, 1));
            }

            return DateMgr.Game.GetTime(new DateTime(now.Year, now.Month, 15));
        }
    }
}

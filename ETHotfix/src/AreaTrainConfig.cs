/*
 * Holds the area-train schedule, seat encoding, output formulas and level-to-service mapping.
 * CreateTimer anchors a ChainTimer at the StartTime string with a one-day interval. It places
 * Begin at offset 0 and Day1 at MaxTrainTimeVip, then appends Day2 to Day6, Balance and Finish. A
 * seat packs room and seat number into one int, and CalcProduct uses the seat number together with
 * the service to choose a harvest config that sets exp and score per minute. GetService turns a
 * player level into one of the ten services, and GetRankIdByService maps that service onto its
 * child board through CampRanks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ETModel;

namespace ETHotfix
{
    public class AreaTrainConfig
    {
        // 开启时间
        public const string StartTime = "20250317120000";

        // 每个房间的座位数量
        public const int SeatNumPerRoom = 7;
        
        // 搜索名额数量
        public const int MaxSeekNum = 10;
        
        // 防守时间
        public const int ProtectTime = 3600;
        
        // vip防守时间
        public const int ProtectTimeVip = 3600 * 3;
        
        // 最大时间
        public const int MaxTrainTime = 3600 * 8;
        
        // vip最大时间
        public const int MaxTrainTimeVip = 3600 * 12;
        
        // 机器人进入时间
        public static readonly int[] RobotTime = { 6, 14, 22 };
        /// <summary>
        /// Paired by index exactly like the god-fall arrays, so service 11 maps to rank 2002, and
        /// they must stay declared before CampRanks for static initialization order.
        /// </summary>
        public static readonly int[] AreaTrainService = { 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
        public static readonly int[] AreaTrainChildRanks = { 2002, 2003, 2004, 2005, 2006, 2007, 2008, 2009, 2010, 2011 };
        public static readonly Dictionary<int, int> CampRanks = BindCampRank();

        static Dictionary<int, int> BindCampRank()
        {
            var count = AreaTrainService.Length;
            var result = new Dictionary<int, int>(count);
            for (int i = 0; i < count; i++)
            {
                result.Add(AreaTrainService[i], AreaTrainChildRanks[i]);
            }

            return result;
        }
        
        public static ChainTimer StartClient(Action<ChainTimer> handler = null)
        {
            var timer = CreateTimer();
            // Same shape as the god-fall client timer: an optional handler, offset 90 and debug
            // config on top of the server setup.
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
            var timer = ChainTimer.Create("AreaTrain");
            timer.SetTime(StartTime).SetInterval(1, TimeUnitType.Day)
                .AddNode(0, AreaTrainState.Begin);
            
            // Day1 sits MaxTrainTimeVip (43200) after Begin. Day2 to Day6 are appended with 86400
            // each, Balance with 82800 and Finish with 5.
            timer.AddNode(MaxTrainTimeVip, AreaTrainState.Day1)
                .AppendNode(86400, AreaTrainState.Day2)
                .AppendNode(86400, AreaTrainState.Day3)
                .AppendNode(86400, AreaTrainState.Day4)
                .AppendNode(86400, AreaTrainState.Day5)
                .AppendNode(86400, AreaTrainState.Day6)
                .AppendNode(82800, AreaTrainState.Balance)
                .AppendNode(5, AreaTrainState.Finish);
            
            return timer;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int BuildSeat(int room, int no)
        {
            // The seat number takes the low 4 bits, so it must be 0 to 15 (SeatNumPerRoom 7 fits).
            // For example, room 3 and seat 5 give 0x35 (53), and ParseSeat(53) returns (3, 5).
            return room << 4 | no;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (int room, int no) ParseSeat(int seat)
        {
            return (seat >> 4, seat & 0xF);
        }

        /// <summary>
        /// Returns (exp, score). With zero or negative minutes both are 0. A positive seat counts
        /// as occupied and takes its rates from the harvest config, and a missing config yields (0,
        /// 0). Without a seat, exp is 15 per minute scaled by 1 + addition when addition is
        /// positive; score stays 0 and isDouble has no effect on that path. For example, 20 minutes
        /// with addition 0.5 gives 300 × 1.5 = 450 exp.
        /// </summary>
        public static (int, int) CalcProduct(int seat, int minutes, Fix64 addition, bool isDouble, int service)
        {
            int exp = 0, score = 0;
            if (minutes > 0)
            {
                if (seat > 0) // 占领
                {
                    // The room part is discarded, so seats with the same number share one harvest
                    // config per service.
                    var (_, no) = ParseSeat(seat);
                    var config = CastleTrainCampHarvestConfigCategory.Instance.GetConfig(service, no);
                    if (config != null)
                    {
                        return CalcProduct(config, minutes, addition, isDouble);
                    }
                    return (exp, score);
                }

                exp = 15 * minutes;
                if (addition > 0)
                {
                    exp = (exp * (1 + addition)).int_value;
                }
            }

            return (exp, score);
        }
        
        /// <summary>
        /// Scales Score and Fruit by 1 + addition when addition is positive and by 2 when isDouble
        /// is set, then multiplies by minutes. Fruit becomes exp and Score becomes score, returned
        /// in that order. For example, Score 2, Fruit 3, addition 0.5, double and 10 minutes give
        /// exp 90 and score 60.
        /// </summary>
        public static (int, int) CalcProduct(CastleTrainCampHarvestConfig config, int minutes, Fix64 addition, bool isDouble)
        {
            if (minutes <= 0 || config == null)
            {
                return (0, 0);
            }

            Fix64 baseScore = config.Score;
            Fix64 baseFruit = config.Fruit;
            if (addition > 0)
            {
                baseScore *= (1 + addition);
                baseFruit *= (1 + addition);
            }

            if (isDouble)
            {
                baseScore *= 2;
                baseFruit *= 2;
            }
                        
            // The int conversion happens only after multiplying by minutes, so fractional
            // per-minute rates still add up over time.
            var score =  (baseScore * minutes).int_value;
            var exp = (baseFruit * minutes).int_value;
            return (exp, score);
        }
        
        public static bool IsChildRank(int type)
        {
            return ListHelper.Contains(AreaTrainChildRanks, type);
        }

        public static bool IsTrainRank(int type)
        {
            // 2001 is the main training board, and the ten ids in AreaTrainChildRanks are its
            // child boards.
            return type == 2001 || ListHelper.Contains(AreaTrainChildRanks, type);
        }

        public static int GetService(int level, World world)
        {
            var index = 0;
            // Uses the game's own level thresholds when world and world.Game exist, and otherwise
            // CommonConfig's defaults. The loop counts thresholds until it finds the first one at
            // or above level.
            foreach (var lv in world?.Game?.AreaTrainLevel ?? CommonConfig.AreaTrainLevel)
            {
                if (level <= lv)
                {
                    break;
                }

                index++;
            }

            // The count is clamped to the last service, so a level above every threshold lands on
            // service 20. For example, with thresholds [10, 20, 30], level 15 picks index 1
            // (service 12) and level 40 picks index 3 (service 14).
            index = Math.Min(index, AreaTrainService.Length - 1);
            return AreaTrainService[index];
        }

        public static int GetRankIdByService(int service)
        {
            if (CampRanks.TryGetValue(service, out var rankId))
            {
                return rankId;
            }
            Log.Error($"无法正确查找对应服务控制的排行榜{service}");
            // An unknown service is logged and falls back to 2002, the first child board.
            return 2002;
        }
    }
}

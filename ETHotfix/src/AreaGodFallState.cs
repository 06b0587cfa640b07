/*
 * Packs god-fall phases into ints and reads them back. Values 0 to 3 are plain lifecycle states.
 * Fight states keep the day in bits 16 to 19 and the round in bits 8 to 11, and the low byte holds
 * the sub-round that AreaGodFallConfig.AppendTime ORs in. The helpers decode these fields,
 * classify states and compute the next state a newcomer may join.
 */
namespace ETHotfix
{
    public class AreaGodFallState
    {
        public const int Null = 0;
        public const int Begin = 1;
        public const int Balance = 2;
        public const int Finish = 3;

        /// <summary>
        /// Day1Round1 is 0x10100 (65792), and Day6Round2 is 0x60200.
        /// </summary>
        public const int Day1Round1 = 1 << 16 | 1 << 8;
        public const int Day1Round2 = 1 << 16 | 2 << 8;
        
        public const int Day2Round1 = 2 << 16 | 1 << 8;
        public const int Day2Round2 = 2 << 16 | 2 << 8;
        
        public const int Day3Round1 = 3 << 16 | 1 << 8;
        public const int Day3Round2 = 3 << 16 | 2 << 8;
        
        public const int Day4Round1 = 4 << 16 | 1 << 8;
        public const int Day4Round2 = 4 << 16 | 2 << 8;
        
        public const int Day5Round1 = 5 << 16 | 1 << 8;
        public const int Day5Round2 = 5 << 16 | 2 << 8;
        
        public const int Day6Round1 = 6 << 16 | 1 << 8;
        public const int Day6Round2 = 6 << 16 | 2 << 8;

        public static readonly int[] FightStateList =
        {
            Day1Round1, Day1Round2,
            Day2Round1, Day2Round2,
            Day3Round1, Day3Round2,
            Day4Round1, Day4Round2,
            Day5Round1, Day5Round2,
            Day6Round1, Day6Round2,
        };

        public static bool InSeason(int state)
        {
            return state != Finish && state != Balance;
        }

        public static bool IsFighting(int state)
        {
            // Both the day and the round fields must be nonzero, so the lifecycle values 0 to 3
            // never count as fighting.
            return (state & 0xF0000) != 0 && (state & 0xF00) != 0;
        }

        public static bool IsBegin(int state)
        {
            return state == Begin;
        }

        public static int GetDay(int state)
        {
            return (state & 0xF0000) >> 16;
        }

        public static int GetRoundNum(int state)
        {
            return (state & 0xF00) >> 8;
        }

        public static int GetSubRoundNum(int state)
        {
            return state & 0xFF;
        }

        /// <summary>
        /// Begin leads to Day1Round1. During round 1 of day d the result is round 2 of the same
        /// day, and during round 2 it is round 1 of day d+1, except after day 6, which gives
        /// Balance. The sub-round byte is dropped, so Day3Round2|5 (0x30205) gives Day4Round1
        /// (0x40100). Non-fighting states come back unchanged.
        /// </summary>
        public static int GetJoinState(int state)
        {
            if (state == Begin)
            {
                return Day1Round1;
            }
            
            if (IsFighting(state))
            {
                var day = GetDay(state);
                var round = GetRoundNum(state);
                if (round == 1) // 第二场
                {
                    return (day) << 16 | 2 << 8;
                }

                if (day < 6)
                {
                    return (day + 1) << 16 | 1 << 8;
                }

                return Balance;
            }

            return state;
        }

        public static bool CanMatch(int state, int joinState)
        {
            // Works because the day sits in the highest bits, then the round, then the sub-round,
            // so a later phase always compares numerically greater within fight states.
            return joinState <= state;
        }

        public static int GetStateRoundState(int state)
        {
            // Clears the sub-round byte, so 0x30205 becomes 0x30200.
            return state >> 8 << 8;
        }
    }
}

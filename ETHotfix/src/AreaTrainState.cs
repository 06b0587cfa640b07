/*
 * Lifecycle states take values 0 to 3, and day states set bit 8 (0x100) with the day number in the
 * low byte, so Day3 is 0x103; InSeason is false only for Balance and Finish, and IsDouble is true
 * only for Day5 and Day6.
 */
namespace ETHotfix
{
    public class AreaTrainState
    {
        public const int Null = 0;
        public const int Begin = 1;
        public const int Balance = 2;
        public const int Finish = 3;
        
        public const int Day1 = 1 << 8 | 1;
        public const int Day2 = 1 << 8 | 2;
        public const int Day3 = 1 << 8 | 3;
        public const int Day4 = 1 << 8 | 4;
        public const int Day5 = 1 << 8 | 5;
        public const int Day6 = 1 << 8 | 6;

        public static bool InSeason(int state)
        {
            return state != Finish && state != Balance;
        }

        public static bool IsDouble(int state)
        {
            return state == Day5 || state == Day6;
        }
    }
}

/*
 * Builds the anniversary game's chain timer. The activity days are split into cycles of 2 ×
 * Duration + 1 days; each cycle has two stages, each with assign, battle, settling and balance
 * nodes, and ends with a one-day gap. Assign state codes are the stage number with 48 ORed in, and
 * StartClient starts the timer shifted by 90 seconds.
 */
namespace ETHotfix
{
    public class AnniversaryGameTimerState
    {
        public static int GetAssignState(int stage)
        {
            // Example: stage 1 gives 49, and IsAssignState(49) is true because 49 & 240 is 48;
            // stage numbers of 16 or more reach the bits that check reads.
            return stage | 48;
        }

        public static bool IsAssignState(int state)
        {
            return (state & 240) == 48;
        }
    }

    public class AnniversaryGameTimerConfig
    {
        public const int CampCount = 4;
        public const int AssignTime = 1800;
        public const int SettlingTime = 900;
        // 假期持续天数
        public const int Duration = 3;

        public static ETModel.ChainTimer StartClient(ETModel.AnniversaryGame theme, System.Action<ETModel.ChainTimer> handler = null)
        {
            var timer = CreateTimer(theme.GetConfig(), theme.StartTime);
            timer.SetHandler(handler)
                .SetOffset(90) // * 本地对服务端计时器往后偏移 90 秒
                .ConfigDebug(true)
                .ConfigSkipLoop(true)
                .ConfigSkipNode(true)
                .Start();
            return timer;
        }

        public static ETModel.ChainTimer CreateTimer(ThemesConfig config, long startTime)
        {
            int battleSpan = Duration;
            int duration = config.Duration; // 活动持续天数

            var timer = ETModel.ChainTimer.Create("AnniversaryGame")
                .SetTime(startTime)
                .ConfigSkipNode(true);

            int advance = 0;
            // With Duration 3 a cycle is 7 days; a 14-day activity gives 2 cycles and stages 1 to
            // 4, and leftover days that do not fill a whole cycle get no nodes.
            for (int i = 0, count = duration / (2 * battleSpan + 1); i < count; i++)
            {
                advance = AddStageNodes(timer, advance, 2 * i + 1, battleSpan);
                advance = AddStageNodes(timer, advance, 2 * i + 2, battleSpan);
                advance += 86400; // 每次都增加一天
            }

            return timer;
        }

        private static int AddStageNodes(ETModel.ChainTimer timer, int advance, int stage, int span)
        {
            timer.AddNode(advance, AnniversaryGameTimerState.GetAssignState(stage));
            timer.AddNode(advance + AssignTime, ThemeBossTimerState.GetBattleState(stage));

            // Example for the first stage: assign at 0, battle at 1800, settling at 258300,
            // balance at 259200; the second stage ends at 518400, and the one-day gap moves the
            // next cycle to 604800.
            advance += span * 86400 - SettlingTime;
            timer.AddNode(advance, ThemeBossTimerState.GetSettlingState(stage));

            advance += SettlingTime;
            timer.AddNode(advance, ThemeBossTimerState.GetBalanceState(stage));

            return advance;
        }
    }
}

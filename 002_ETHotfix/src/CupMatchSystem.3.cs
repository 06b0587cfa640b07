using ETModel;

namespace ETHotfix
{
    public static partial class CupMatchSystem
    {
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
            ChainTimer timer = ChainTimer.Create("ZoneCup").SetTime(DateMgr.Game.GetWeekStartTime(App.OpenTime));
            timer.AddNode(0, ZoneCupState.Start);
            timer.AddNode(Day, ZoneCupState.Group);
            AddRounds(timer, Day, 1);
            timer.AddNode(3 * Day, ZoneCupState.FinalPrepare);
            timer.AddNode(4 * Day, ZoneCupState.Final);
            AddRounds(timer, 4 * Day, ZoneCupState.GroupRounds + 1);
            timer.AddNode(5 * Day, ZoneCupState.Finish);
            self.Timer = timer.SetInterval(1, TimeUnitType.Week)
                .ConfigSkipLoop()
                .ConfigSkipNode()
                .SetHandler(t => self.OnCupTimer(t));
            self.Timer.Start();
        }

        private static void AddRounds(ChainTimer timer, int day, int first)
        {
            for (int i = 0; i < ZoneCupState.GroupRounds; i++)
            {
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
            if (self.Version != timer.StartTime)
            {
                self.SyncRemote();
            }
            self.OnTimer(timer);
        }
    }
}

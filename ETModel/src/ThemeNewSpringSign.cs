namespace ETModel
{
    /// <summary>
    /// A new-year sign-in theme: day d (from 0, the start day) is signed on that day, or later by
    /// a catch-up that uses one Retroactive; a step pays once that many days are signed.
    /// </summary>
    public class ThemeNewSpringSign : Theme
    {
        public int Retroactive { get; set; }

        /// <summary>
        /// Whether day d can be signed now: it is today.
        /// </summary>
        public bool CheckDailyReward(int day)
        {
            return day == this.GetDays();
        }

        /// <summary>
        /// Whether the step of that many signed days is reached.
        /// </summary>
        public bool CheckStepReward(int step)
        {
            return step > 0 && this.Bonused.Count >= step;
        }

        /// <summary>
        /// The steps paid, a bit each (bit = the step's days) in ProgValue2.
        /// </summary>
        public static class StepValue
        {
            public static bool Check(Theme theme, int step)
            {
                return step >= 0 && step < 32 && (theme.ProgValue2 & (1 << step)) != 0;
            }

            public static void Set(Theme theme, int step, bool value)
            {
                if (step < 0 || step >= 32)
                {
                    return;
                }
                theme.ProgValue2 = value ? theme.ProgValue2 | (1 << step) : theme.ProgValue2 & ~(1 << step);
            }
        }
    }
}

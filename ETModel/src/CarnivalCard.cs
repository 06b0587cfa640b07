using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A carnival card-matching theme: Level is the highest level cleared (of 3), JoinTimes the
    /// plays of level 3, BuyTimes the plays bought; the cards of the current board that are
    /// matched are kept until its balance.
    /// </summary>
    public class CarnivalCard : Theme
    {
        public const int FreeTimes = 3;

        public int BuyTimes { get; set; }
        public int JoinTimes { get; set; }
        public int Level { get; set; }
        public bool Balanced { get; set; }
        public HashSet<int> FinishedCards { get; set; } = new HashSet<int>();

        public int GetNextLevel()
        {
            return System.Math.Min(this.Level + 1, 3);
        }

        /// <summary>
        /// Plays end a day before the theme does (its last day is for rewards).
        /// </summary>
        public long GetJoinLimitTime()
        {
            return this.EndTime > 0 ? this.EndTime - 86400 : long.MaxValue;
        }

        public int GetMaxTimes()
        {
            return FreeTimes + this.BuyTimes;
        }

        /// <summary>
        /// Auto play opens once all three levels were cleared.
        /// </summary>
        public bool IsAutoChallengeUnlocked()
        {
            return this.Level >= 3;
        }

        public bool IsCardFinish(int card)
        {
            return this.FinishedCards.Contains(card);
        }

        public bool IsBalanced()
        {
            return this.Balanced;
        }
    }
}

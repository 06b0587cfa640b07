namespace ETHotfix
{
    /// <summary>
    /// The cup's states. A phase is the low nibble: Start (teams are set), Group (the group
    /// rounds), FinalPrepare (teams are set again), Final, Finish. A round's state packs its
    /// kind (Vote, then Result) in bits 4 to 7 and the round in bits 8 to 11 for group rounds 1
    /// to 6, in bits 12 to 15 for final rounds 7 to 12 (as 1 to 6): round 1's vote is 0x110,
    /// round 7's 0x1010, round 12's result 0x6040. Timers compare states by node order.
    /// </summary>
    public static class ZoneCupState
    {
        public const int Start = 1;
        public const int Group = 2;
        public const int FinalPrepare = 10;
        public const int Final = 11;
        public const int Finish = 15;

        public const int Vote = 1 << 4;
        public const int Result = 4 << 4;

        public const int GroupRounds = 6;
        public const int Rounds = 12;

        /// <summary>
        /// The vote state of each round, by round (index 0 unused).
        /// </summary>
        public static readonly int[] VoteStates = BuildVoteStates();

        private static int[] BuildVoteStates()
        {
            var states = new int[Rounds + 1];
            for (int round = 1; round <= Rounds; round++)
            {
                states[round] = GetRoundState(round, Vote);
            }
            return states;
        }

        public static int GetRoundState(int round, int kind)
        {
            return round <= GroupRounds ? round << 8 | kind : (round - GroupRounds) << 12 | kind;
        }

        /// <summary>
        /// The round a round state is of; 0 for a phase.
        /// </summary>
        public static int GetStateRound(int state)
        {
            int group = (state >> 8) & 0xF;
            int final = (state >> 12) & 0xF;
            return group > 0 ? group : final > 0 ? final + GroupRounds : 0;
        }

        public static bool IsVote(int state)
        {
            return (state & 0xF0) == Vote && GetStateRound(state) > 0;
        }

        public static bool IsResult(int state)
        {
            return (state & 0xF0) == Result && GetStateRound(state) > 0;
        }

        public static bool IsOver(int state)
        {
            return state == Finish;
        }

        /// <summary>
        /// The round whose vote is open; 0 when none is.
        /// </summary>
        public static int GetRound(int state)
        {
            return IsVote(state) ? GetStateRound(state) : 0;
        }

        /// <summary>
        /// How many rounds have opened their vote by this state, so can be viewed.
        /// </summary>
        public static int GetViewVoteRound(int state)
        {
            int round = GetStateRound(state);
            if (round > 0)
            {
                return round;
            }
            switch (state)
            {
                case FinalPrepare:
                case Final:
                    return GroupRounds;
                case Finish:
                    return Rounds;
                default:
                    return 0;
            }
        }
    }
}

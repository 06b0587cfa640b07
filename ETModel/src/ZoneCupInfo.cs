using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A role's part in the cross-server cup of one version: its vote coins, its vote per round
    /// and whether this server takes part.
    /// </summary>
    public class ZoneCupInfo : IRoleObject
    {
        public const string Unavailable = "ZoneCup_Unavailable";

        [JsonIgnore]
        private Role domain;

        Role IRoleObject.Domain { get => this.domain; set => this.domain = value; }

        public long Version;

        /// <summary>
        /// The last round whose vote coins were given.
        /// </summary>
        public int VoteRound;

        public int VoteCoin;
        public bool IsBalanced;
        public bool CanJoin;
        public bool CanWorship;

        /// <summary>
        /// The side (1 or 2) voted for in each round, and the coins staked.
        /// </summary>
        public Dictionary<int, int> Votes = new Dictionary<int, int>();
        public Dictionary<int, int> VoteValues = new Dictionary<int, int>();

        public void Clear()
        {
            this.VoteRound = 0;
            this.Votes.Clear();
            this.VoteValues.Clear();
            this.IsBalanced = false;
        }

        public void SetVote(int round, int target)
        {
            this.Votes[round] = target;
        }

        public void SetVoteValue(int round, int num)
        {
            this.VoteValues[round] = num;
        }

        public int GetVote(int round)
        {
            return this.Votes.TryGetValue(round, out int target) ? target : 0;
        }
    }
}

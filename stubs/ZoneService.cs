// Stand-in for the cross-server zone (another server of the cluster): the god region's seasons
// (ranks, battles, its host with guards, blessing requests and rewards), the cup (the game
// servers' parts, teams, votes, matches) and the dan seasons (members, matches, results). It
// keeps what the game servers send it in memory, answers from that, and sends its messages to a
// game server through the callback that server registered (the handler's name and its data).
// Messages are the numbers of the game's ZMI and RpcMessages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    public class ZoneService
    {
        /// <summary>
        /// The cluster's guid of an actor id, as the game servers write it.
        /// </summary>
        public Func<long, string> GuidOf = id => id.ToString();

        private readonly Dictionary<int, Action<string, Dictionary<string, object>>> games = new Dictionary<int, Action<string, Dictionary<string, object>>>();
        private readonly Dictionary<long, GodSeason> gods = new Dictionary<long, GodSeason>();
        private readonly Dictionary<long, Cup> cups = new Dictionary<long, Cup>();
        private readonly Dictionary<long, Dictionary<long, DanMember>> dans = new Dictionary<long, Dictionary<long, DanMember>>();
        private readonly Dictionary<long, DanBattle> danBattles = new Dictionary<long, DanBattle>();
        private readonly Random random = new Random();
        private long sequence;

        private class GodEntry
        {
            public long ActorId;
            public string Name;
            public long Power;
            public int Dist;
        }

        private class GodBattle
        {
            public GodEntry Left;
            public GodEntry Right;
            public int Rank;
        }

        private class GodSeason
        {
            public readonly Dictionary<int, GodEntry> Ranks = new Dictionary<int, GodEntry>();
            public readonly Dictionary<long, GodBattle> Battles = new Dictionary<long, GodBattle>();
            public readonly Dictionary<long, Dictionary<string, object>> Guards = new Dictionary<long, Dictionary<string, object>>();
            public readonly Dictionary<long, Dictionary<string, object>> Requests = new Dictionary<long, Dictionary<string, object>>();
            public readonly Dictionary<long, Dictionary<string, object>> Grayers = new Dictionary<long, Dictionary<string, object>>();
            public readonly HashSet<long> Blessed = new HashSet<long>();
            public Dictionary<string, object> Setting = new Dictionary<string, object>();
            public long RewardG;
            public long RewardExp;

            public int RankOf(long actorId)
            {
                return this.Ranks.Where(p => p.Value.ActorId == actorId).Select(p => p.Key).FirstOrDefault();
            }

            public GodEntry Host => this.Ranks.TryGetValue(1, out GodEntry host) ? host : null;
        }

        private class Cup
        {
            public readonly Dictionary<int, int> Dists = new Dictionary<int, int>();
            public readonly Dictionary<string, Dictionary<string, object>> Teams = new Dictionary<string, Dictionary<string, object>>();
            public readonly Dictionary<int, List<Dictionary<string, object>>> Votes = new Dictionary<int, List<Dictionary<string, object>>>();
            public readonly Dictionary<int, int> Winners = new Dictionary<int, int>();
        }

        private class DanMember
        {
            public long ActorId;
            public string Guid;
            public string Name;
            public int Dist;
            public int Score;
        }

        private class DanBattle
        {
            public long Season;
            public long Left;
            public long Right;
        }

        /// <summary>
        /// Registers a game server (dist) and where its messages go.
        /// </summary>
        public void Register(int dist, Action<string, Dictionary<string, object>> send)
        {
            this.games[dist] = send;
        }

        private void Send(int dist, string name, Dictionary<string, object> data)
        {
            if (this.games.TryGetValue(dist, out var send))
            {
                send(name, data);
            }
        }

        private static Dictionary<string, object> Data(params object[] keyValues)
        {
            var data = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                data[(string)keyValues[i]] = keyValues[i + 1];
            }
            return data;
        }

        private static Dictionary<string, object> Error(string code)
        {
            return Data("err", code);
        }

        private static object Get(Dictionary<string, object> d, string key)
        {
            return d != null && d.TryGetValue(key, out object value) ? value : null;
        }

        private static long L(Dictionary<string, object> d, string key)
        {
            object value = Get(d, key);
            return value == null ? 0 : Convert.ToInt64(value);
        }

        private static int I(Dictionary<string, object> d, string key)
        {
            return (int)L(d, key);
        }

        private static bool B(Dictionary<string, object> d, string key)
        {
            object value = Get(d, key);
            return value != null && Convert.ToBoolean(value);
        }

        private static string S(Dictionary<string, object> d, string key)
        {
            return Get(d, key)?.ToString();
        }

        /// <summary>
        /// A request of a game server (its dist) for the season or cup of the key.
        /// </summary>
        public Dictionary<string, object> Handle(long key, ushort msg, int dist, Dictionary<string, object> args)
        {
            args = new Dictionary<string, object>(args ?? new Dictionary<string, object>());
            switch (msg)
            {
                case 4101: return Data("List", this.GodList(key, 3));
                case 4102: return this.GodData(key, args);
                case 4103: return Data("List", this.GodList(key, int.MaxValue));
                case 4104: return this.GodBegin(key, args, dist);
                case 4105: return this.GodFinish(key, args);
                case 4106: return this.God(key).Battles.Remove(L(args, "BattleId")) ? Data() : Error("Battle_Data_Expired");
                case 4107: return Data("List", this.GodList(key, int.MaxValue), "Host", this.God(key).Host?.ActorId ?? 0);
                case 4108: return this.HostData(key);
                case 4109: return this.God(key).Host == null ? Error("GodRegion_No_Host") : Data("List", new[] { this.HostData(key) });
                case 4110: return this.ToGuard(key, args);
                case 4111: return this.RequestGrayer(key, args);
                case 4112: return this.ForHost(key, args, season => Data("List", season.Requests.Values.ToList()));
                case 4113: return this.ForHost(key, args, season => { season.Setting = args; return Data(); });
                case 4114: return this.ForHost(key, args, season => this.Agree(season, L(args, "Target")));
                case 4115: return this.ForHost(key, args, season => season.Requests.Remove(L(args, "Target")) ? Data() : Error("Data_Error"));
                case 4116: return this.ForHost(key, args, season => this.AnswerAll(season, B(args, "Argee")));
                case 4117: return this.God(key).Requests.Remove(L(args, "ActorId")) ? Data() : Error("Data_Error");
                case 4118: return this.OverBlessing(key, args);
                case 4119: return this.ForHost(key, args, season => Data("G", season.RewardG, "Exp", season.RewardExp));
                case 4120: return this.ForHost(key, args, season => this.TakeHostReward(season));
                case 5101: return this.UpdateTeam(key, args);
                case 5102: return this.Vote(key, args, dist);
                case 5103: return Data("datas", Enumerable.Range(1, 12).Select(r => this.Match(key, r)).Where(m => m != null).ToArray());
                case 5104: return this.Match(key, I(args, "round")) ?? Error("Data_Error");
                case 5105: return Data("list", Enumerable.Range(1, 12).Select(r => this.Match(key, r)).Where(m => m != null && (S(m, "left") == S(args, "guid") || S(m, "right") == S(args, "guid"))).ToArray());
                case 5106: return Data("groups", this.Participants(key).Select(m => Data("guid", m.Guid, "name", m.Name, "dist", m.Dist, "score", m.Score)).ToArray());
                case 5107: return this.LoadMatch(key, I(args, "round"));
                case 5108: return this.DanRank(key, L(args, "role"));
                case 5109: return this.SyncRemote(key, dist);
                case 5110: return this.DanJoin(key, args, dist);
                case 5111: return this.DanMate(key, args);
                case 5112: return this.DanResult(args);
                case 5113: return this.danBattles.Remove(L(args, "id")) ? Data() : Error("Battle_Data_Expired");
                default: return Error("Data_Error");
            }
        }

        #region God region
        private GodSeason God(long key)
        {
            if (!this.gods.TryGetValue(key, out GodSeason season))
            {
                season = new GodSeason();
                this.gods.Add(key, season);
            }
            return season;
        }

        private List<Dictionary<string, object>> GodList(long key, int count)
        {
            return this.God(key).Ranks.OrderBy(p => p.Key).Take(count)
                .Select(p => Data("Rank", p.Key, "ActorId", p.Value.ActorId, "Name", p.Value.Name, "Power", p.Value.Power, "Dist", p.Value.Dist)).ToList();
        }

        /// <summary>
        /// The actor's rank in the season, and whether it is the host the season before left.
        /// </summary>
        private Dictionary<string, object> GodData(long key, Dictionary<string, object> args)
        {
            long actorId = L(args, "ActorId");
            long previous = this.gods.Keys.Where(k => k < key).DefaultIfEmpty(0).Max();
            bool host = previous > 0 && this.God(previous).Host?.ActorId == actorId;
            return Data("Cookie", L(args, "Cookie"), "Rank", this.God(key).RankOf(actorId), "Host", host ? 1 : 0);
        }

        /// <summary>
        /// A challenge of a rank: its holder must be the one named (a robot holds an empty rank),
        /// and the attacker must stand below it.
        /// </summary>
        private Dictionary<string, object> GodBegin(long key, Dictionary<string, object> args, int dist)
        {
            GodSeason season = this.God(key);
            int rank = I(args, "Rank");
            long left = L(args, "LeftActId");
            long right = L(args, "RightActId");
            season.Ranks.TryGetValue(rank, out GodEntry holder);
            if ((holder != null && holder.ActorId != right) || (holder == null && season.RankOf(right) > 0))
            {
                return Error("GodRegion_Rank_Changed");
            }
            int leftRank = season.RankOf(left);
            if (leftRank > 0 && leftRank <= rank)
            {
                return Error("Data_Error");
            }
            if (season.Battles.Values.Any(b => b.Left.ActorId == left || b.Right.ActorId == right || b.Left.ActorId == right || b.Right.ActorId == left))
            {
                return Error("Battle_Exists_Other");
            }
            long id = ++this.sequence;
            season.Battles[id] = new GodBattle
            {
                Left = new GodEntry { ActorId = left, Name = S(args, "LeftName"), Power = L(args, "LeftPower"), Dist = dist },
                Right = holder ?? new GodEntry { ActorId = right, Name = S(args, "RightName"), Power = L(args, "RightPower") },
                Rank = rank,
            };
            return Data("BattleId", id, "Rank", leftRank);
        }

        /// <summary>
        /// A winner takes the rank and a real holder takes the winner's old one (or leaves the
        /// ranks); the holder's server is told its new rank.
        /// </summary>
        private Dictionary<string, object> GodFinish(long key, Dictionary<string, object> args)
        {
            GodSeason season = this.God(key);
            long id = L(args, "BattleId");
            if (!season.Battles.Remove(id, out GodBattle battle))
            {
                return Error("Battle_Data_Expired");
            }
            bool isWin = B(args, "IsWin");
            if (!isWin)
            {
                return Data("result", Data("IsWin", false, "Rank", battle.Rank));
            }
            int leftRank = season.RankOf(battle.Left.ActorId);
            bool real = season.Ranks.TryGetValue(battle.Rank, out GodEntry holder) && holder.ActorId == battle.Right.ActorId;
            if (leftRank > 0)
            {
                season.Ranks.Remove(leftRank);
            }
            season.Ranks[battle.Rank] = battle.Left;
            if (real)
            {
                if (leftRank > 0)
                {
                    season.Ranks[leftRank] = holder;
                }
                holder.Dist = I(args, "RDist") > 0 ? I(args, "RDist") : holder.Dist;
                this.Send(holder.Dist, "MSG_CS2G_GODREGION_RANK", Data("me", this.GuidOf(holder.ActorId), "time", key, "rank", leftRank));
            }
            return Data("LeftRank", battle.Rank, "RightRank", real ? leftRank : 0, "result", Data("IsWin", true, "Rank", battle.Rank));
        }

        private Dictionary<string, object> HostData(long key)
        {
            GodSeason season = this.God(key);
            if (season.Host == null)
            {
                return Error("GodRegion_No_Host");
            }
            return Data("Host", season.Host.ActorId, "Name", season.Host.Name, "Dist", season.Host.Dist,
                "Guards", season.Guards.Keys.ToList(), "Grayers", season.Grayers.Keys.ToList());
        }

        private Dictionary<string, object> ForHost(long key, Dictionary<string, object> args, Func<GodSeason, Dictionary<string, object>> action)
        {
            GodSeason season = this.God(key);
            if (season.Host == null)
            {
                return Error("GodRegion_No_Host");
            }
            return season.Host.ActorId == L(args, "ActorId") ? action(season) : Error("GodRegion_Not_Host");
        }

        private Dictionary<string, object> ToGuard(long key, Dictionary<string, object> args)
        {
            GodSeason season = this.God(key);
            long actorId = L(args, "ActorId");
            if (season.Host == null || season.Host.ActorId == actorId || season.Guards.ContainsKey(actorId))
            {
                return Error("Data_Error");
            }
            season.Guards[actorId] = args;
            season.RewardG += 5;
            return Data("Guards", season.Guards.Count);
        }

        /// <summary>
        /// Asks the host for its blessing: a small reward now, more with the VIP addition and for
        /// a friend or legion member of the host.
        /// </summary>
        private Dictionary<string, object> RequestGrayer(long key, Dictionary<string, object> args)
        {
            GodSeason season = this.God(key);
            long actorId = L(args, "ActorId");
            if (season.Host == null || season.Host.ActorId != L(args, "Target") || actorId == season.Host.ActorId)
            {
                return Error("Data_Error");
            }
            if (season.Requests.ContainsKey(actorId) || season.Grayers.ContainsKey(actorId))
            {
                return Error("GodRegion_Requested");
            }
            season.Requests[actorId] = args;
            long g = 10 * (100 + L(args, "Add")) / 100 + (B(args, "IsFriend") ? 5 : 0) + (B(args, "IsMember") ? 5 : 0);
            return Data("G", g, "Exp", 10 * L(args, "Level"));
        }

        private Dictionary<string, object> Agree(GodSeason season, long actorId)
        {
            if (!season.Requests.Remove(actorId, out Dictionary<string, object> request))
            {
                return Error("Data_Error");
            }
            season.Grayers[actorId] = request;
            season.RewardG += 10;
            season.RewardExp += 50;
            return Data();
        }

        private Dictionary<string, object> AnswerAll(GodSeason season, bool agree)
        {
            foreach (long actorId in season.Requests.Keys.ToList())
            {
                if (agree)
                {
                    this.Agree(season, actorId);
                }
                else
                {
                    season.Requests.Remove(actorId);
                }
            }
            return Data();
        }

        /// <summary>
        /// A blessed role ends its blessing and takes its reward, once.
        /// </summary>
        private Dictionary<string, object> OverBlessing(long key, Dictionary<string, object> args)
        {
            GodSeason season = this.God(key);
            long actorId = L(args, "ActorId");
            if (!season.Grayers.TryGetValue(actorId, out Dictionary<string, object> request) || !season.Blessed.Add(actorId))
            {
                return Error("Data_Error");
            }
            return Data("G", 20 * (100 + L(request, "Add")) / 100, "Exp", 20 * L(request, "Level"));
        }

        private Dictionary<string, object> TakeHostReward(GodSeason season)
        {
            var reward = Data("G", season.RewardG, "Exp", season.RewardExp);
            season.RewardG = 0;
            season.RewardExp = 0;
            return reward;
        }
        #endregion

        #region Cup
        private Cup GetCup(long key)
        {
            if (!this.cups.TryGetValue(key, out Cup cup))
            {
                cup = new Cup();
                this.cups.Add(key, cup);
            }
            return cup;
        }

        /// <summary>
        /// The cup's players: the best 16 of the latest dan season with players up to the cup's
        /// key (its own week's, else the week's before).
        /// </summary>
        private List<DanMember> Participants(long key)
        {
            var season = this.dans.Where(p => p.Key <= key && p.Value.Count > 0).OrderBy(p => p.Key).Select(p => p.Value).LastOrDefault();
            return season == null ? new List<DanMember>() : Ranked(season).Take(16).ToList();
        }

        /// <summary>
        /// A game server joins the cup: it is told its number of players, and the last cup's.
        /// </summary>
        private Dictionary<string, object> SyncRemote(long key, int dist)
        {
            int num = this.Participants(key).Count(m => m.Dist == dist);
            this.GetCup(key).Dists[dist] = num;
            int last = this.cups.Where(p => p.Key < key && p.Value.Dists.ContainsKey(dist)).OrderBy(p => p.Key).Select(p => p.Value.Dists[dist]).LastOrDefault();
            this.Send(dist, "MSG_CS2G_ZONECUP_SYNC_REMOTE", Data("version", key, "num", num, "last", last));
            return Data();
        }

        private Dictionary<string, object> UpdateTeam(long key, Dictionary<string, object> args)
        {
            string guid = S(args, "guid");
            if (!this.Participants(key).Any(m => m.Guid == guid))
            {
                return Error("ZoneCup_Unavailable");
            }
            this.GetCup(key).Teams[guid] = args;
            return Data();
        }

        /// <summary>
        /// A round's match: the round's pair of players, the votes for each side, the winner once
        /// settled (0 before); null when the cup has too few players.
        /// </summary>
        private Dictionary<string, object> Match(long key, int round)
        {
            List<DanMember> players = this.Participants(key);
            if (round < 1 || round > 12 || players.Count < 2)
            {
                return null;
            }
            Cup cup = this.GetCup(key);
            DanMember left = players[(2 * round - 2) % players.Count];
            DanMember right = players[(2 * round - 1) % players.Count];
            List<Dictionary<string, object>> votes = cup.Votes.TryGetValue(round, out var list) ? list : new List<Dictionary<string, object>>();
            return Data("round", round, "left", left.Guid, "leftName", left.Name, "right", right.Guid, "rightName", right.Name,
                "votes1", votes.Where(v => I(v, "target") == 1).Sum(v => L(v, "num")), "votes2", votes.Where(v => I(v, "target") == 2).Sum(v => L(v, "num")),
                "winner", cup.Winners.TryGetValue(round, out int winner) ? winner : 0);
        }

        private Dictionary<string, object> LoadMatch(long key, int round)
        {
            Dictionary<string, object> match = this.Match(key, round);
            if (match == null)
            {
                return Error("Data_Error");
            }
            Cup cup = this.GetCup(key);
            match["leftTeam"] = cup.Teams.TryGetValue(S(match, "left"), out var left) ? Get(left, "team") : null;
            match["rightTeam"] = cup.Teams.TryGetValue(S(match, "right"), out var right) ? Get(right, "team") : null;
            return match;
        }

        private Dictionary<string, object> Vote(long key, Dictionary<string, object> args, int dist)
        {
            int round = I(args, "round");
            Dictionary<string, object> match = this.Match(key, round);
            if (match == null)
            {
                return Error("Data_Error");
            }
            if (I(match, "winner") > 0)
            {
                return Error("ZoneCup_Vote_Expired");
            }
            Cup cup = this.GetCup(key);
            if (!cup.Votes.TryGetValue(round, out var votes))
            {
                votes = new List<Dictionary<string, object>>();
                cup.Votes.Add(round, votes);
            }
            if (votes.Any(v => S(v, "role") == S(args, "role")))
            {
                return Error("ZoneCup_Voted");
            }
            args["dist"] = dist;
            votes.Add(args);
            return Data();
        }

        /// <summary>
        /// The zone settles a round's match: the side whose team has more power wins (the first
        /// side on a tie), and each vote for it is paid twice its stake on the voter's server.
        /// The start's timer of the zone (Api.Zone.StartCupTimer) does it at the round's result.
        /// </summary>
        public int SettleCupRound(long key, int round)
        {
            Dictionary<string, object> match = this.Match(key, round);
            if (match == null || I(match, "winner") > 0)
            {
                return 0;
            }
            Cup cup = this.GetCup(key);
            long Power(string guid) => cup.Teams.TryGetValue(guid, out var team) && Get(team, "team") is Dictionary<string, object> doc
                && Get(doc, "team") is Dictionary<string, object> inner ? L(inner, "Power") : 0;
            int winner = Power(S(match, "left")) >= Power(S(match, "right")) ? 1 : 2;
            cup.Winners[round] = winner;
            foreach (var vote in cup.Votes.TryGetValue(round, out var votes) ? votes : new List<Dictionary<string, object>>())
            {
                if (I(vote, "target") == winner)
                {
                    this.Send(I(vote, "dist"), "CMD_CS2G_ZONECUP_VOTE", Data("me", S(vote, "role"), "num", 2 * L(vote, "num")));
                }
            }
            return winner;
        }

        /// <summary>
        /// The zone drops a cup and tells its servers to reset, when the cup finishes.
        /// </summary>
        public void ResetCup(long key)
        {
            if (this.cups.Remove(key, out Cup cup))
            {
                foreach (int dist in cup.Dists.Keys.ToList())
                {
                    this.Send(dist, "MSG_CS2G_ZONECUP_RESET", Data());
                }
            }
        }
        #endregion

        #region Dan
        private Dictionary<long, DanMember> Dan(long season)
        {
            if (!this.dans.TryGetValue(season, out var members))
            {
                members = new Dictionary<long, DanMember>();
                this.dans.Add(season, members);
            }
            return members;
        }

        /// <summary>
        /// The members best first: the higher score, then the lower actor id.
        /// </summary>
        private static IEnumerable<DanMember> Ranked(Dictionary<long, DanMember> members)
        {
            return members.Values.OrderByDescending(m => m.Score).ThenBy(m => m.ActorId);
        }

        private static int RankIn(Dictionary<long, DanMember> members, DanMember member)
        {
            return members.Values.Count(m => m.Score > member.Score || (m.Score == member.Score && m.ActorId < member.ActorId)) + 1;
        }

        private Dictionary<string, object> DanJoin(long season, Dictionary<string, object> args, int dist)
        {
            var members = this.Dan(season);
            long actorId = L(args, "iid");
            if (!members.TryGetValue(actorId, out DanMember member))
            {
                member = new DanMember { ActorId = actorId, Guid = this.GuidOf(actorId), Dist = dist, Score = 1000 };
                members.Add(actorId, member);
            }
            return Data("score", member.Score, "rank", RankIn(members, member));
        }

        /// <summary>
        /// Matches a member with the one of the nearest score.
        /// </summary>
        private Dictionary<string, object> DanMate(long season, Dictionary<string, object> args)
        {
            var members = this.Dan(season);
            if (!members.TryGetValue(L(args, "iid"), out DanMember me))
            {
                return Error("ZoneDan_No_Join");
            }
            me.Name = S(args, "name");
            DanMember enemy = members.Values.Where(m => m != me).OrderBy(m => Math.Abs(m.Score - me.Score)).ThenBy(m => m.ActorId).FirstOrDefault();
            if (enemy == null)
            {
                return Error("Ladder_Match_Error");
            }
            long id = ++this.sequence;
            this.danBattles[id] = new DanBattle { Season = season, Left = me.ActorId, Right = enemy.ActorId };
            return Data("id", id, "target", enemy.Guid, "seed", (long)this.random.Next(1, int.MaxValue), "dist", enemy.Dist,
                "lrank", RankIn(members, me), "lscore", me.Score, "rrank", RankIn(members, enemy), "rscore", enemy.Score);
        }

        /// <summary>
        /// A won battle moves 20 points from the loser to the winner, a lost one 10.
        /// </summary>
        private Dictionary<string, object> DanResult(Dictionary<string, object> args)
        {
            if (!this.danBattles.Remove(L(args, "id"), out DanBattle battle))
            {
                return Error("Battle_Data_Expired");
            }
            var members = this.Dan(battle.Season);
            DanMember me = members[battle.Left];
            DanMember enemy = members[battle.Right];
            bool win = B(args, "win");
            int points = win ? 20 : 10;
            (DanMember winner, DanMember loser) = win ? (me, enemy) : (enemy, me);
            winner.Score += points;
            loser.Score = Math.Max(0, loser.Score - points);
            return Data("lrank", RankIn(members, me), "lscore", me.Score, "rrank", RankIn(members, enemy), "rscore", enemy.Score,
                "result", Data("win", win, "points", points));
        }

        private Dictionary<string, object> DanRank(long season, long actorId)
        {
            var members = this.Dan(season);
            var list = Ranked(members).Take(10)
                .Select((m, i) => Data("guid", m.Guid, "name", m.Name, "dist", m.Dist, "score", m.Score, "rank", i + 1)).ToList();
            members.TryGetValue(actorId, out DanMember me);
            return Data("list", list, "rank", me == null ? 0 : RankIn(members, me), "score", me?.Score ?? 0);
        }
        #endregion
    }
}

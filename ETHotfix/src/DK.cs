/*
 * Groups the string keys of DData entries by feature so that writers and readers use identical
 * text. The nested classes only scope the names and hold no state. Keys are case-sensitive, so
 * Battle.IsWin ("iswin") and CastlePeak.IsWin ("IsWin") are different entries. Keys in different
 * groups that share the same text, such as the ActorId keys, address the same entry within one
 * DData.
 */
namespace ETHotfix
{
    /// <summary>
    /// The keys of the game's data (DData) by feature; most keys are their own names.
    /// </summary>
    public static class DK
    {
        public static class Battle
        {
            /// <summary>
            /// This key is lower-case, unlike CastlePeak.IsWin.
            /// </summary>
            public const string IsWin = "iswin";
            public const string Opponent = "Opponent";
            public const string Seed = "Seed";
        }

        public static class CastlePeak
        {
            public const string Actor = "Actor";
            public const string ActorId = "ActorId";
            /// <summary>
            /// This is the same text as Skill.Add.
            /// </summary>
            public const string Add = "Add";
            public const string AreaBF = "AreaBF";
            public const string AreaNow = "AreaNow";
            public const string Cookie = "Cookie";
            public const string G = "G";
            public const string HeadFrame = "HeadFrame";
            public const string Host = "Host";
            public const string Icon = "Icon";
            public const string IsRobot = "IsRobot";
            public const string IsWin = "IsWin";
            public const string LDist = "LDist";
            /// <summary>
            /// The Left and Right keys come in matching sets: actor id, name, power and rank for
            /// each side.
            /// </summary>
            public const string LeftActId = "LeftActId";
            public const string LeftName = "LeftName";
            public const string LeftPower = "LeftPower";
            public const string LeftRank = "LeftRank";
            public const string List = "List";
            public const string Name = "Name";
            public const string Power = "Power";
            public const string RDist = "RDist";
            public const string Rank = "Rank";
            public const string RankBF = "RankBF";
            public const string RankNow = "RankNow";
            public const string Region = "Region";
            public const string RightActId = "RightActId";
            public const string RightName = "RightName";
            public const string RightPower = "RightPower";
            public const string RightRank = "RightRank";
            public const string Score = "Score";
            public const string ScoreBF = "ScoreBF";
            public const string ScoreNow = "ScoreNow";
            /// <summary>
            /// The constant is named Team but its text is lower-case "team", the same as Role.Team.
            /// </summary>
            public const string Team = "team";
        }

        public static class Friend
        {
            public const string IsFriend = "IsFriend";
        }

        public static class Legion
        {
            public const string IsMember = "IsMember";
        }

        public static class Plaza
        {
            /// <summary>
            /// This is the same text as CastlePeak.ActorId, so within one DData both constants read
            /// the same entry.
            /// </summary>
            public const string ActorId = "ActorId";
        }

        public static class Skill
        {
            public const string Add = "Add";
        }

        public static class Zone
        {
            public const string BattleId = "BattleId";
        }

        public static class Role
        {
            public const string Bonus = "Bonus";
            public const string Dist = "Dist";
            public const string Exp = "Exp";
            public const string Level = "Level";
            public const string List = "List";
            /// <summary>
            /// Here the text differs from the constant name: LogDB is "logDb", Result is "result"
            /// and ResultDb is "resultDb".
            /// </summary>
            public const string LogDB = "logDb";
            public const string Rank = "Rank";
            public const string Record = "Record";
            public const string Result = "result";
            public const string ResultDb = "resultDb";
            public const string Target = "Target";
            public const string Team = "team";
        }
    }
}

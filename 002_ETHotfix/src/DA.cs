using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The game's events for the "DataAcquisition" analytics (DataPlatformComponent's consumer),
    /// each with the role it is of.
    /// </summary>
    public static class DA
    {
        private static void Track(Player player, string eventName, Dictionary<string, object> data)
        {
            data["role_id"] = player.Guid;
            data["role_name"] = player.Name;
            data["dist"] = player.Role.Figure.DistId;
            SingleComponent<DataPlatformComponent>.Instance?.DA?.Track(eventName, data);
        }

        /// <summary>
        /// A Castle Peak or god-region battle: its kinds, the battle and defender, both powers,
        /// the diamonds paid, the outcome, the attacker's area, rank and score before and after,
        /// and the free battles it had left.
        /// </summary>
        public static void LogCastlePeakBattle(Player player, int logType, int pvpType, string seedUid, string defUid,
            long atkPow, long defPow, int diamond, bool win, string areaBf, string areaNow, int rankBf, int rankNow,
            int scoreBf, int scoreNow, int freeTimes)
        {
            Track(player, "castle_peak_battle", new Dictionary<string, object>
            {
                ["log_type"] = logType,
                ["pvp_type"] = pvpType,
                ["battle_id"] = seedUid,
                ["defender_id"] = defUid,
                ["lineup_power"] = atkPow,
                ["enemy_power"] = defPow,
                ["diamond"] = diamond,
                ["is_win"] = win,
                [DK.CastlePeak.AreaBF] = areaBf,
                [DK.CastlePeak.AreaNow] = areaNow,
                [DK.CastlePeak.RankBF] = rankBf,
                [DK.CastlePeak.RankNow] = rankNow,
                [DK.CastlePeak.ScoreBF] = scoreBf,
                [DK.CastlePeak.ScoreNow] = scoreNow,
                ["free_times"] = freeTimes,
            });
        }

        /// <summary>
        /// A cross-server dan battle: its kind, its week, and the role before and after and its
        /// enemy (rank, score, dan each).
        /// </summary>
        public static void LogZoneDanBattle(Player player, int type, string weekStart, DData before, DData after, DData enemy)
        {
            Track(player, "zone_dan_battle", new Dictionary<string, object>
            {
                ["type"] = type,
                ["week_start"] = weekStart,
                ["before"] = before,
                ["after"] = after,
                ["enemy"] = enemy,
            });
        }
    }
}

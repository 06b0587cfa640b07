using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The game's events for the data platform ("DataAcquisition"), sent through its consumer
    /// when the server has one.
    /// </summary>
    public static class DA
    {
        /// <summary>
        /// One card of a draw (type 99 wish, 98 shape): the idx-th of count under the draw's uid.
        /// </summary>
        public static void LogDraw(Player player, string uid, int type, int count, int[] heroes, int idx, int item, bool isHero, int oldPity, int newPity, bool isFree)
        {
            DataPlatformComponent.Instance?.DA?.Track("draw", new DData(
                "role_id", player.Guid, "role_name", player.Name, "dist", App.DistId, "draw_uid", uid, "draw_type", type,
                "draw_count", count, "heroes", heroes, "index", idx, "item", item, "is_hero", isHero,
                "old_pity", oldPity, "new_pity", newPity, "is_free", isFree));
        }

        public static void LogThroneOff(ThroneEns throne, long unitIid, int pos)
        {
            DataPlatformComponent.Instance?.DA?.Track("throne_off", new DData(
                "throne_id", throne.ClassId, "throne_level", throne.Level, "throne_star", throne.Star, "unit_uid", unitIid.UID(), "pos", pos));
        }

        public static void LogThroneRebirth(ThroneEns throne, int level, int star)
        {
            DataPlatformComponent.Instance?.DA?.Track("throne_rebirth", new DData(
                "throne_id", throne.ClassId, "level_before", level, "star_before", star));
        }

        public static void LogEquipOper(Player player, EquipEns equip, int op, int num, int level)
        {
            DataPlatformComponent.Instance?.DA?.Track("equip_oper", new DData(
                "role_id", player.Guid, "equip_id", equip.ClassId, "equip_uid", equip.IID.UID(), "op", op, "num", num, "level", level));
        }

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

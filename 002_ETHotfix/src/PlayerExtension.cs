using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// The recruitment pools (quality to unit ids) of DrawHelper. Without the leader unlocked only
    /// guard units can be drawn.
    /// </summary>
    public static class PlayerExtension
    {
        /// <summary>
        /// Every race's pool for race None, else the race's own.
        /// </summary>
        public static Dictionary<int, List<int>> GetDrawPool(bool isUnlockLeader, UnitRace race)
        {
            DrawHelper helper = DrawHelper.Instance;
            if (race == UnitRace.None)
            {
                return isUnlockLeader ? helper.Configs : helper.GuardConfigs;
            }
            return (isUnlockLeader ? helper.RaceConfigs : helper.RaceGuardConfigs).GetValue((int)race);
        }

        public static Dictionary<int, List<int>> GetDimmingDrawPool(bool isUnlockLeader)
        {
            return isUnlockLeader ? DrawHelper.Instance.DimmingConfigs : DrawHelper.Instance.GuardDimmingConfigs;
        }

        /// <summary>
        /// The units of a quality that a soul stone of the race (0 for every race) gives; orange
        /// ones only of the given kind.
        /// </summary>
        public static List<int> GetSoulStonePool(bool isUnlockLeader, int quality, int childType, ExDrawType exDrawType = ExDrawType.None)
        {
            List<int> pool = GetDrawPool(isUnlockLeader, (UnitRace)childType)?.GetValue(quality);
            if (pool == null || !quality.IsQualityGreaterOrEqual(Quality.Orange))
            {
                return pool;
            }
            return pool.FindAll(id => UnitConfigCategory.Instance.Get(id).GetUnitExDrawType() == exDrawType);
        }
    }
}

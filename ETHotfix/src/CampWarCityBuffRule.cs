/*
 * Decides whether a city buff applies to a city held by a faction. Base cities and a faction id of
 * 0 or below never qualify. Type 1 is active on any other held city, and type 2 is active only
 * when the city is surrounded, meaning every neighbor has a known owner and that owner is a
 * different faction. The faction reader returns null for a city with no known owner.
 */
using System;

namespace ETHotfix
{
    public static class CampWarCityBuffRule
    {
        public static bool IsActive(int buffType, int cityId, int factionId, Func<int, int?> getFactionId)
        {
            if (CampWarCityConfig.IsBaseCity(cityId) || factionId <= 0)
            {
                return false;
            }

            switch (buffType)
            {
                case 1:
                    return true;
                case 2:
                    return IsSurrounded(cityId, factionId, getFactionId);
                default:
                    return false;
            }
        }

        public static bool IsSurrounded(int cityId, int factionId, Func<int, int?> getFactionId)
        {
            if (getFactionId == null)
            {
                return false;
            }

            // Passes the reader itself as context to the generic overload, with a lambda that just
            // calls it.
            return IsSurrounded(cityId, factionId, getFactionId,
                (reader, neighborId) => reader(neighborId));
        }

        public static bool IsSurrounded<TContext>(int cityId, int factionId, TContext context, Func<TContext, int, int?> getFactionId)
        {
            if (getFactionId == null)
            {
                return false;
            }

            // A city with no neighbor list, or an empty one, is never surrounded.
            var neighborIds = CampWarCityConfig.GetNeighborIds(cityId);
            if (neighborIds == null || neighborIds.Length == 0)
            {
                return false;
            }

            foreach (var neighborId in neighborIds)
            {
                var neighborFactionId = getFactionId(context, neighborId);
                // A single neighbor that has no owner or belongs to the same faction breaks the
                // encirclement.
                if (!neighborFactionId.HasValue || neighborFactionId.Value == factionId)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

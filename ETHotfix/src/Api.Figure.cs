using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static partial class Api
    {
        /// <summary>
        /// How roles look to others (their figure), from their home server (this one).
        /// </summary>
        public static class Figure
        {
            /// <summary>
            /// The role's figure: {Icon, HeadFrame, Power (its PvP team's), Name}; null when
            /// there is no such role.
            /// </summary>
            public static async ETTask<DData> GetAsync(string guid)
            {
                ETModel.Player player = await SingleComponent<PlayerComponent>.Instance.GetOrLoad(guid.UID());
                if (player == null)
                {
                    return null;
                }
                Role role = player.Role;
                long power = player.GetTeamDb(TeamType.CountryPvpDefense).QueryData(DK.CastlePeak.Team).QueryLong(DK.CastlePeak.Power);
                return new DData(DK.CastlePeak.Icon, role.Figure.Icon, DK.CastlePeak.HeadFrame, role.Figure.HeadFrame,
                    DK.CastlePeak.Power, power, DK.CastlePeak.Name, role.Name);
            }

            /// <summary>
            /// Applies each role's figure to its item; items without a guid (robots) are skipped.
            /// </summary>
            public static async ETTask ResolveAsync<T>(IList<T> items, Func<T, string> guidOf, Action<T, DData> apply)
            {
                foreach (T item in items)
                {
                    string guid = guidOf(item);
                    DData figure = guid == null ? null : await GetAsync(guid);
                    if (figure != null)
                    {
                        apply(item, figure);
                    }
                }
            }

            public static ETTask ResolveAsync(RoleModelInfo[] infos)
            {
                return ResolveAsync(infos, info => info.Guid, (info, figure) =>
                {
                    info.Model = figure.QueryInt(DK.CastlePeak.Icon);
                    info.Name = figure.QueryString(DK.CastlePeak.Name);
                });
            }
        }
    }
}

/*
 * Declares server roles as bit flags, so one value can combine several roles, and adds a helper
 * that tests whether two role sets overlap.
 */
using System;

namespace ETModel
{
    /// <summary>
    /// The roles a server process plays; one process may play several.
    /// </summary>
    [Flags]
    public enum AppType
    {
        None = 0,
        Manager = 1,
        Gate = 1 << 1,
        Zone = 1 << 2,
        Rank = 1 << 3,
        Battle = 1 << 4,
        DailyBoss = 1 << 5,
        ZoneTools = 1 << 6,
        Game = 1 << 8,
        Cross = 1 << 11,
        ClientH = 1 << 30,
        ClientM = 1 << 31,

        AllServer = Manager | Gate | Zone | Rank | Battle | DailyBoss | ZoneTools | Game | Cross,
    }

    public static class AppTypeHelper
    {
        public static bool Is(AppType have, AppType want)
        {
            // Returns true when any one flag is shared, not all of them: Is(Gate | Zone, Zone |
            // Rank) is true, and asking for None is always false.
            return (have & want) != 0;
        }
    }
}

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
        Game = 1 << 2,
        Cross = 1 << 3,
        Zone = 1 << 4,
        Rank = 1 << 5,
        Battle = 1 << 6,
        DailyBoss = 1 << 7,
        ZoneTools = 1 << 8,

        AllServer = Manager | Gate | Game | Cross | Zone | Rank | Battle | DailyBoss | ZoneTools,
    }

    public static class AppTypeHelper
    {
        public static bool Is(AppType have, AppType want)
        {
            return (have & want) != 0;
        }
    }
}

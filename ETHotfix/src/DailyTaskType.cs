namespace ETHotfix
{
    /// <summary>
    /// Daily tasks: today's progress (Role.Task), and the kinds of the dan's daily tasks.
    /// </summary>
    public static class DailyTaskType
    {
        public const int JOIN_ZONEDAN = 301;
        public const int ZONEDAN_BATTLE_TIME = 302;
        public const int ZONEDAN_WIN_TIME = 303;
    }
}

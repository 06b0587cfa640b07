using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Castle Peak slots as one number: region * 1000 + score, which orders slots region first
    /// and is also the actor id of the robot at that slot.
    /// </summary>
    public static class CastlePeakConfig
    {
        public static int BuildScore(int region, int score)
        {
            return region * 1000 + score;
        }

        /// <summary>
        /// Robot ids are slot numbers, which as ids carry app 0; a role's id carries its app's.
        /// </summary>
        public static bool IsRobot(long actorId)
        {
            return actorId > 0 && actorId.IsRobot();
        }
    }
}

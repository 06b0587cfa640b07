/*
 * Loads and stores the first-charge version in the common Redis store under FirstChargeVersionKey,
 * and keeps the working value on ChargeComponent.
 */
using ETModel;

namespace ETHotfix
{
    public static class ChargeComponentSystem
    {
        public static async ETTask Load(this ChargeComponent self)
        {
            string version = await Redis.COMMON.GetAsync(ChargeComponent.FirstChargeVersionKey);
            // A missing key gives 0, and int.Parse throws if the stored text is not an integer.
            self.FirstChargeVersion = version == null ? 0 : int.Parse(version);
        }

        /// <summary>
        /// Sets the first-charge version (a time) and keeps it in Redis.
        /// </summary>
        public static void SetFirstChargeVersion(this ChargeComponent self, int time)
        {
            self.FirstChargeVersion = time;
            // The write is not awaited: the in-memory value changes at once, and the Redis write
            // completes later.
            Redis.COMMON.SetAsync(ChargeComponent.FirstChargeVersionKey, time.ToString()).Coroutine();
            Log.Info($"first charge version set to {DateMgr.Game.GetTimeDesc(time)}");
        }
    }
}

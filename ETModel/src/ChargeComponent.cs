namespace ETModel
{
    /// <summary>
    /// Charge settings of this server: the first-charge version (roles whose first charge came
    /// before it may have a first charge again), kept in Redis (COMMON).
    /// </summary>
    public class ChargeComponent : SingleComponent<ChargeComponent>
    {
        public const string FirstChargeVersionKey = "charge:firstversion";

        public int FirstChargeVersion;
    }
}

namespace ETModel
{
    /// <summary>
    /// The cross-server legion cup.
    /// </summary>
    public class ZoneLegionCupComponent : SingleComponent<ZoneLegionCupComponent>
    {
        public ZoneLegionCupData Data = new ZoneLegionCupData();
    }
}

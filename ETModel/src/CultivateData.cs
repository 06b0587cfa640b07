namespace ETModel
{
    /// <summary>
    /// What a role's cultivation adds up to: the levels of its drones (with their break levels)
    /// and of its throne fetters, worked out again by the Refresh calls when they change.
    /// </summary>
    public class CultivateData
    {
        private readonly Role role;

        public int DroneLevels { get; private set; }
        public int ThroneFetterLevels { get; private set; }

        public CultivateData(Role role)
        {
            this.role = role;
            this.RefreshDrone();
            this.RefreshThroneFetter();
        }

        public void RefreshDrone()
        {
            int levels = 0;
            foreach (DroneEns drone in this.role.DroneContainer.Values)
            {
                levels += drone.Level + drone.BreakLevel;
            }
            this.DroneLevels = levels;
        }

        public void RefreshThroneFetter()
        {
            int levels = 0;
            foreach (int level in this.role.Profile.ThroneFetters.Values)
            {
                levels += level;
            }
            this.ThroneFetterLevels = levels;
        }
    }
}

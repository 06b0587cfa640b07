namespace ETHotfix
{
    /// <summary>
    /// A unit's plain attack: the time passed since the last one, against its interval.
    /// </summary>
    public class AtkComponent
    {
        private readonly SubUnit unit;

        public Fix64 PassTime;

        public AtkComponent(SubUnit unit)
        {
            this.unit = unit;
        }

        /// <summary>
        /// Sets the time passed to a share of the interval (1: the next attack is due now).
        /// </summary>
        public void SetPassTimeBySpeed(float percentage)
        {
            this.PassTime = this.unit.UnitData.AtkInterval * percentage;
        }

        public void Update()
        {
            this.PassTime += FrameTimer.FrameSeconds;
        }

        public bool TryAttack()
        {
            if (this.PassTime < this.unit.UnitData.AtkInterval)
            {
                return false;
            }
            this.PassTime = Fix64.zero;
            return true;
        }
    }
}

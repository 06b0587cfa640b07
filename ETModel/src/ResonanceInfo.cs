using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// Equip resonance: the role's strongest units resonate, and their resonance level is the
    /// lowest level among the hero equips they wear (0 when they wear none).
    /// </summary>
    public class ResonanceInfo
    {
        public const int UnitCount = 5;

        private readonly Role role;

        public int Level { get; private set; }

        public ResonanceInfo(Role role)
        {
            this.role = role;
        }

        public List<long> GetUnits()
        {
            return this.role.UnitContainer.Values.OrderByDescending(u => u.Power).Take(UnitCount).Select(u => u.IID).ToList();
        }

        public bool UnitInResonance(long iid)
        {
            return this.GetUnits().Contains(iid);
        }

        /// <summary>
        /// Works the level out again; a change is told to the client when notify is set.
        /// </summary>
        public void RefreshEquipResonance(bool notify)
        {
            List<long> units = this.GetUnits();
            List<int> levels = this.role.HeroEquips.Items.Values.Where(e => units.Contains(e.Equiper)).Select(e => e.Level).ToList();
            int level = levels.Count > 0 ? levels.Min() : 0;
            if (level != this.Level)
            {
                this.Level = level;
                if (notify)
                {
                    this.role.AddExtraMessage((int)ExtraMessageType.Resonance, 0);
                }
            }
        }
    }
}

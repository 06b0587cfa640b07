using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// An emblem: two skills with their levels, and the units that wear it.
    /// </summary>
    public class EmblemEns : Ens
    {
        /// <summary>
        /// Skill and level of slot 0, then of slot 1.
        /// </summary>
        public int[] Skills = new int[4];

        /// <summary>
        /// Instance ids of the units that wear it.
        /// </summary>
        public List<long> Wearers = new List<long>();

        /// <summary>
        /// A copy of the wearers, so taking it off them while walking it is safe.
        /// </summary>
        [JsonIgnore]
        public List<long> Equipers => new List<long>(this.Wearers);

        /// <summary>
        /// The first wearer, 0 for none; setting it makes that unit the only wearer.
        /// </summary>
        [JsonIgnore]
        public long Equiper
        {
            get => this.Wearers.Count > 0 ? this.Wearers[0] : 0;
            set
            {
                this.Wearers.Clear();
                if (value > 0)
                {
                    this.Wearers.Add(value);
                }
            }
        }

        [JsonIgnore]
        public bool IsEquip => this.Wearers.Count > 0;

        public (int, int) GetSkillInfo(int slot)
        {
            return (this.Skills[slot * 2], this.Skills[slot * 2 + 1]);
        }

        public void AddSkill(int slot, int skill, int level)
        {
            this.Skills[slot * 2] = skill;
            this.Skills[slot * 2 + 1] = level;
        }
    }
}

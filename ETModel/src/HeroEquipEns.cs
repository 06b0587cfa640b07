using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// An equip worn by a hero (Equiper, the unit's instance id).
    /// </summary>
    public class HeroEquipEns : Ens
    {
        public int Level = 1;
        public int Star;
        public long Equiper;

        [JsonIgnore]
        public bool IsEquip => this.Equiper > 0;
    }
}

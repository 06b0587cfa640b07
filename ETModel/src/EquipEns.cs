namespace ETModel
{
    /// <summary>
    /// An equip in the bag. Plain equips of a class stack (Amount) under the class id as their
    /// instance id; an unaided one (taken off a hero, with its own growth) stands alone.
    /// </summary>
    public class EquipEns : Ens
    {
        public int Amount = 1;
        public bool IsUnaided;
        public int Level = 1;
        public int Star;
        public int SLevel;
        public int Awake;
    }
}

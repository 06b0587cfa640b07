namespace ETModel
{
    /// <summary>
    /// A thing a role owns one by one (an equip, an emblem, a throne, a drone): its instance id,
    /// its config id and its slot in its container.
    /// </summary>
    public abstract class Ens
    {
        public long IID;
        public int ClassId;
        public int Index;
    }
}

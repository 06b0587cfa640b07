namespace ETModel
{
    /// <summary>
    /// How other roles see a role: its level (and the experience the next one needs), looks,
    /// server and PvP power.
    /// </summary>
    public class RoleFigure
    {
        public int Level = 1;
        public long NextExp;
        public int Icon;
        public int HeadFrame;
        public int Vip;

        /// <summary>
        /// The dist (server) the role belongs to.
        /// </summary>
        public int DistId = 1;

        /// <summary>
        /// The power of its PvP defense team when that was last made.
        /// </summary>
        public long PvpPower;
    }
}

/*
 * Holds a drone's Level, which starts at 1, and BreakLevel, which starts at 0.
 */
namespace ETModel
{
    public class DroneEns : Ens
    {
        public int Level = 1;
        public int BreakLevel;
    }
}

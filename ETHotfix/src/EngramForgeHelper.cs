/*
 * Reads and clears the chip slots kept per team type in EngramForgeInfo.Slots. Each slot uses two
 * adjacent longs: first the equip id, then its child id.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The chip slots (1 to 4) of a team's scheme in EngramForgeInfo.
    /// </summary>
    public static class EngramForgeHelper
    {
        private static long[] GetSlots(EngramForgeInfo info, TeamType teamType)
        {
            return info.Slots.TryGetValue((int)teamType, out long[] slots) ? slots : null;
        }

        public static long GetEquipIid(this EngramForgeInfo info, TeamType teamType, int slot)
        {
            // Slot n maps to indices 2(n-1) and 2(n-1)+1, so slot 3 reads index 4 here and index 5
            // for the child. A team with no array gives 0, and a slot past the array's end throws.
            return GetSlots(info, teamType)?[(slot - 1) * 2] ?? 0;
        }

        public static long GetEquipChildIid(this EngramForgeInfo info, TeamType teamType, int slot)
        {
            return GetSlots(info, teamType)?[(slot - 1) * 2 + 1] ?? 0;
        }

        public static void ClearEquipSlot(this EngramForgeInfo info, TeamType teamType, int slot)
        {
            long[] slots = GetSlots(info, teamType);
            // A team with no array is left as it is; no array is created here.
            if (slots != null)
            {
                slots[(slot - 1) * 2] = 0;
                slots[(slot - 1) * 2 + 1] = 0;
            }
        }
    }
}

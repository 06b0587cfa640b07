using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Throne rules from the throne table.
    /// </summary>
    public class ThroneHelper : SingleComponent<ThroneHelper>
    {
        /// <summary>
        /// Whether the player's throne has the slot open: activated and at the slot's level.
        /// </summary>
        public bool CheckThroneSlotUnlock(Player player, int throneId, int slot)
        {
            ThroneEns throne = player.Thrones.Get(throneId);
            int[] levels = ThroneConfigCategory.Instance.Get(throneId)?.SlotLevels;
            return throne != null && levels != null && slot >= 0 && slot < levels.Length && throne.Level >= levels[slot];
        }
    }
}

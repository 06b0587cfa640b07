using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Chips and what they make, from the item table.
    /// </summary>
    public class ItemHelper : SingleComponent<ItemHelper>
    {
        /// <summary>
        /// The item a chip composes into, 0 for an item that is not a chip.
        /// </summary>
        public static int GetPieceItemId(int piece)
        {
            return ItemConfigCategory.Instance.Get(piece)?.ComposeItem ?? 0;
        }

        /// <summary>
        /// The chip of an item (an equip or a throne), 0 when it has none.
        /// </summary>
        public static int GetPieceId(int item)
        {
            return ItemConfigCategory.Instance.GetPiece(item);
        }

        /// <summary>
        /// The chip of a hero's unit config id.
        /// </summary>
        public int GetUnitPieceID(int unitId)
        {
            return GetPieceId(unitId);
        }
    }
}

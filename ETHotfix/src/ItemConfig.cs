using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// An item. A soul stone or a star-up material belongs to a race (ChildType, 0 for every race);
    /// Other holds a soul stone's pool shares (BlueProp, SSProp, SSSProp, DimmingProp). A chip
    /// (Piece) makes ComposeItem (a unit, an equip or a throne) from ComposeNum of it.
    /// </summary>
    public class ItemConfig : IConfig
    {
        public ItemType ItemType { get; protected set; }
        public int Quality { get; protected set; }
        public int ChildType { get; protected set; }
        public DData Other { get; protected set; } = new DData();
        public int ComposeItem { get; protected set; }
        public int ComposeNum { get; protected set; }

        public ItemConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ItemConfigCategory : ACategory<ItemConfig>
    {
        public static ItemConfigCategory Instance;

        private Dictionary<(ItemType, int, int), int> m_RaceItems;
        private Dictionary<int, int> m_Pieces;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_RaceItems = new Dictionary<(ItemType, int, int), int>();
            foreach (ItemConfig config in dict.Values)
            {
                m_RaceItems.TryAdd((config.ItemType, config.ChildType, config.Quality), config.Id);
            }
            m_Pieces = new Dictionary<int, int>();
            foreach (ItemConfig config in dict.Values)
            {
                if (config.ItemType == ItemType.Piece)
                {
                    m_Pieces.TryAdd(config.ComposeItem, config.Id);
                }
            }
        }

        /// <summary>
        /// The star-up material of the race and quality, 0 when there is none.
        /// </summary>
        public int GetUnitQualityItemByRaceAndQuality(UnitRace race, Quality quality)
        {
            return m_RaceItems.GetValue((ItemType.UnitQualityItem, (int)race, (int)quality));
        }

        /// <summary>
        /// The soul stone of the race and quality, 0 when there is none.
        /// </summary>
        public int GetRaceSoulStone(UnitRace race, Quality quality)
        {
            return m_RaceItems.GetValue((ItemType.SoulStone, (int)race, (int)quality));
        }

        /// <summary>
        /// The orange soul stone of the light or the dark race, half and half.
        /// </summary>
        public int GetRandomDimmingSoulStone(RandomX random)
        {
            return GetRaceSoulStone(random.Next(2) == 0 ? UnitRace.Demigod : UnitRace.Darkin, Quality.Orange);
        }

        public ItemType GetItemType(int id)
        {
            return Get(id)?.ItemType ?? ItemType.None;
        }

        /// <summary>
        /// The slot of an equip item, None for any other item.
        /// </summary>
        public EquipType GetEquipType(int id)
        {
            ItemConfig config = Get(id);
            return config?.ItemType == ItemType.Equip ? (EquipType)config.ChildType : EquipType.None;
        }

        /// <summary>
        /// The chip that makes the item (a unit, an equip or a throne id), 0 when there is none.
        /// </summary>
        public int GetPiece(int item)
        {
            return m_Pieces.GetValue(item);
        }

        public override System.Type ConfigType => typeof(ItemConfig);
        public override string ConfigFile => "ItemConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Equip rules from the item and equip tables.
    /// </summary>
    public static class EquipHelper
    {
        public static int GetQuality(this HeroEquipEns equip)
        {
            return ItemConfigCategory.Instance.Get(equip.ClassId)?.Quality ?? 0;
        }

        /// <summary>
        /// What decomposing a worn equip gives: the chips that make it and its level-up costs.
        /// </summary>
        public static RewardInfos GetEquipDecompose(HeroEquipEns equip, EquipType pos)
        {
            return Decompose(equip.ClassId, equip.Level, pos, 1);
        }

        /// <summary>
        /// What decomposing one bag equip gives, or the whole stack with all.
        /// </summary>
        public static RewardInfos GetEquipDecompose(EquipEns equip, EquipType pos, bool all = false)
        {
            return Decompose(equip.ClassId, equip.Level, pos, all ? equip.Amount : 1);
        }

        private static RewardInfos Decompose(int classId, int level, EquipType pos, int count)
        {
            var infos = new RewardInfos();
            int piece = ItemHelper.GetPieceId(classId);
            if (piece > 0)
            {
                infos.Add(piece, ItemConfigCategory.Instance.Get(piece).ComposeNum * count);
            }
            for (int i = 1; i < level; i++)
            {
                EquipLevelConfig cost = EquipLevelConfigCategory.Instance.GetConfig(pos, i);
                if (cost != null)
                {
                    infos.Add(cost.CostItem, cost.CostNum * count);
                }
            }
            return infos;
        }
    }
}

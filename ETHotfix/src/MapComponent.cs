using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The battlefield's lanes and rows: ten lanes (0 at the bottom, 4 the centre on the land line,
    /// 9 at the top) of LaneHeight each; summon rows of RowHeight, five on the land and three in the
    /// air above it. Depth follows height.
    /// </summary>
    public class MapComponent : SingleComponent<MapComponent>
    {
        public static readonly Fix64 LaneHeight = Fix64.New(0.3f);
        public static readonly Fix64 RowHeight = Fix64.New(0.6f);

        public Fix64 GetLaneY(int lane, bool isLand, BaseBattleField battleField)
        {
            return battleField.BattleInfo.MapStartY + LaneHeight * lane;
        }

        public Fix64 GetWorldZ(Fix64 y, int camp)
        {
            return y;
        }

        public float GetBattleHeight(int camp)
        {
            return (LaneHeight * 9).flt_value;
        }

        public int GetMaxRow(UnitSite site)
        {
            return site == UnitSite.Air ? 3 : 5;
        }

        /// <summary>
        /// The y of a summon row: the land rows from the bottom, the air rows above the top lane.
        /// </summary>
        public Fix64 GetRowY(UnitSite site, int row, BaseBattleField battleField)
        {
            Fix64 start = site == UnitSite.Air ? this.GetLaneY(9, false, battleField) : battleField.BattleInfo.MapStartY;
            return start + RowHeight * row;
        }
    }
}

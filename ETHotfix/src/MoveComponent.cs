namespace ETHotfix
{
    /// <summary>
    /// Moves a unit's depth on its own, for a path that keeps its depth apart from its height.
    /// </summary>
    public class MoveComponent
    {
        private readonly SubUnit unit;

        public MoveComponent(SubUnit unit)
        {
            this.unit = unit;
        }

        public void LockZ(Fix64 z)
        {
            Fix3 pos = this.unit.Position;
            pos.z = z;
            this.unit.RefreshCustomPosition(pos);
        }
    }
}

namespace ETModel
{
    /// <summary>
    /// The cross-server destiny arena (铁域争锋): its season schedule, the season it is in and
    /// that season's state.
    /// </summary>
    public class ZoneDestinyArenaComponent : SingleComponent<ZoneDestinyArenaComponent>
    {
        public ChainTimer Timer;
        public int Season;
        public int State;

        protected override void OnDisposed()
        {
            this.Timer?.Dispose();
            base.OnDisposed();
        }
    }
}

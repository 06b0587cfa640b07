namespace ETModel
{
    /// <summary>
    /// A Tohno Tower theme: ProgValue counts the sweeps, ProgValue2 the battles today.
    /// </summary>
    public class ThemeTohnoTower : Theme
    {
        protected override void ClearDaily()
        {
            this.ProgValue2 = 0;
        }
    }
}

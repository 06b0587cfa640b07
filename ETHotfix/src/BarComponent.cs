namespace ETHotfix
{
    /// <summary>
    /// Plain stand-in for a unit's health bar in the view (a renderer part): a logic field makes
    /// none.
    /// </summary>
    public class BarComponent
    {
        public bool IsShow = true;

        public void ShowBar(bool isShow)
        {
            this.IsShow = isShow;
        }
    }
}

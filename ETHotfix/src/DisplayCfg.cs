namespace ETHotfix
{
    /// <summary>
    /// The model a unit is shown with.
    /// </summary>
    public class DisplayCfg
    {
        public string Model;

        public void RefreshConfigModel(string model)
        {
            this.Model = model;
        }
    }
}

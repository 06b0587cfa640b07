namespace ETModel
{
    /// <summary>
    /// A shop activity (the daily charge shop is activity 40); its entries are config rows.
    /// </summary>
    public class ActivityShop : Activity
    {
    }
}

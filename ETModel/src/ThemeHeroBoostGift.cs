namespace ETModel
{
    /// <summary>
    /// A hero boost gift theme: the hero the role chose for its gifts.
    /// </summary>
    public class ThemeHeroBoostGift : Theme
    {
        public int SelectUnit { get; set; }
    }
}

namespace ETModel
{
    /// <summary>
    /// A chain gift theme: custom gifts in groups, of which the role picks one when they exclude each
    /// other.
    /// </summary>
    public class ThemeChainGift : ThemeCustomGift
    {
        public int SelectGroup { get; set; }
    }
}

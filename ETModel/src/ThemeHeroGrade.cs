namespace ETModel
{
    /// <summary>
    /// A hero-grade theme: ProgValue2 is the chosen hero (an index of its favour group's heroes), ProgValue
    /// that hero's grade record.
    /// </summary>
    public class ThemeHeroGrade : Theme
    {
    }
}

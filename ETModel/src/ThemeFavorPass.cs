namespace ETModel
{
    /// <summary>
    /// A favour pass theme: ProgValue2 is the favourite (an index of its favour group's heroes).
    /// </summary>
    public class ThemeFavorPass : Theme
    {
    }
}

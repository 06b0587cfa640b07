namespace ETModel
{
    /// <summary>
    /// A Halloween draw theme: ProgValue3 counts the role's draws, its rank score.
    /// </summary>
    public class HalloweenDraw : Theme
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A boss rise (balance cup) theme: ProgValue is the best score, ProgValue2 the best score ranked,
    /// ProgValue3 the burdens chosen for the current battle (a bit each).
    /// </summary>
    public class BossRiseBattle : Theme
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A level pass theme: ProgValue is its score, a level each ScoreUnit points; score is bought by the
    /// level.
    /// </summary>
    public class ThemeLevelVip : Theme
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A red-packet rain theme: ProgValue is 1 once the role took its rain.
    /// </summary>
    public class RedPacketRain : Theme
    {
    }
}

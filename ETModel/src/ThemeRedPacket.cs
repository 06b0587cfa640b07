namespace ETModel
{
    /// <summary>
    /// A red-packet theme: the role sends packets of its packet items and grabs others' packets.
    /// </summary>
    public class ThemeRedPacket : Theme
    {
    }
}

namespace ETModel
{
    /// <summary>
    /// A message said in a chat channel: its type (text, a share...), who said it and when.
    /// </summary>
    public class ChatMessage
    {
        public int Channel;
        public int Type;
        public string Guid;
        public string Content;
        public int Time;
    }
}

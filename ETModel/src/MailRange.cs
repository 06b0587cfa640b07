using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The mails of a mailbox after a version: the box's version now, and the mails by their
    /// index (a number as text).
    /// </summary>
    public class MailRange
    {
        public long Version;
        public Dictionary<string, DData> Datas;
    }
}

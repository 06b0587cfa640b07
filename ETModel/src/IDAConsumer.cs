using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Takes the game's "DataAcquisition" analytics events and uploads them.
    /// </summary>
    public interface IDAConsumer
    {
        void Track(string eventName, Dictionary<string, object> data);

        void UserSet(Dictionary<string, object> data);

        void Flush();

        void Close();
    }
}

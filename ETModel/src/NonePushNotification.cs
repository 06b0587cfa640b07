/*
 * An IPushNotification whose two Push overloads return immediately, so any push sent through it is
 * discarded.
 */
using System.Collections.Generic;
using NLog;

namespace ETModel
{
    public class NonePushNotification : IPushNotification
    {
        public void Push(List<string> targets, string title, string content)
        {
            
        }

        public void Push(string target, string title, string content)
        {
           
        }
    }
}

/*
 * An IPushNotification whose two Push overloads and Scan have empty bodies, so every call returns
 * at once and sends nothing.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using System.Text.Json;

namespace ETModel
{
    public class HivePushNotification : IPushNotification
    {
		private const string PushUrl = "https://sandbox-notification.withhive.com/push/send";
		
		public void Push(List<string> targets, string title, string content)
        {
        }

        public void Push(string target, string title, string content)
        {
        }

        public void Scan()
        {
            
        }
    }
}

/*
 * Component holding a HiveBatchConsumer, a Scanner and two HiveChatApi encryptors, ClcsApi and
 * CadsApi, with Now() returning DateMgr.Local.NowStdFormat as the current time text.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Runtime.CompilerServices;

namespace ETModel
{
    public class HiveDataComponent : SingleComponent<HiveDataComponent>
    {
        public HiveBatchConsumer HA;
        public Scanner Scanner;
        
        public HiveChatApi ClcsApi;
        public HiveChatApi CadsApi;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Now()
        {
            return DateMgr.Local.NowStdFormat;
        }
		
    }
}

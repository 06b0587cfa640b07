/*
 * Component holding a TDAnalytics instance and a Scanner, plus an inlined Now() that returns
 * DateMgr.Local.NowStdFormat as the current time text.
 */
using System.Runtime.CompilerServices;
using ThinkingData;
using ThinkingData.Analytics;

namespace ETModel
{
    public class ThinkingDataComponent : SingleComponent<ThinkingDataComponent>
    {
        public TDAnalytics TA;
        public Scanner Scanner;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Now()
        {
            return DateMgr.Local.NowStdFormat;
        }
		
    }
}

/*
 * Measures elapsed time in microseconds through a caller-supplied address. Start writes
 * microseconds since the Unix epoch into the long at that address, and Duration reads it back and
 * subtracts it from the current time.
 */
using System;
using ILRewriteProfilerHelper;
namespace ProfilerHelper
{
    class PerfCounter
    {
        private static DateTime baseTime = DateTime.MinValue;
        public unsafe static void Start(long stime)
        {
            if (baseTime == DateTime.MinValue)
                baseTime = new System.DateTime(1970, 1, 1, 0, 0, 0);
            DateTime nowTime_dt = DateTime.UtcNow;
            // Ten 100-ns ticks make one microsecond.
            long nowTime = (nowTime_dt - baseTime).Ticks / 10; // Microseconds
            *(long*)stime = nowTime;
        }

        public unsafe static long Duration(long stime)
        {
            try
            {
                DateTime nowTime_dt = DateTime.UtcNow;
                long nowTime = (nowTime_dt - baseTime).Ticks / 10; // Microseconds
                long lstime = *(long*)stime;

                // For example, a stored value of 1,000,000 and a current value of 1,250,000 give
                // 250,000 µs. Any exception makes Duration return 0.
                return nowTime - (long)lstime;
            }
            catch (Exception)
            {

            }
            return 0;
        }
    }

}

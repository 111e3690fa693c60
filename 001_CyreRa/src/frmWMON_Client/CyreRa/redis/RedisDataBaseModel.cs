/*
 * Collects per-database Redis figures and writes them as one space-separated text line. The
 * average time-to-live is divided by the interval given to the constructor when it is set.
 * printResult outputs three or four values depending on its flag, and negative values are printed
 * as 0.
 */
using System;

namespace CyreRa.Redis
{

    class RedisDataBaseModel
    {
        private double expiredKeys = 0;
        private double totalKeys = 0;
        private double avgTimeToLive = 0;
        private double dbSize = 0;
        /// <summary>
        /// This is fixed at construction and used only as the divisor in setAvgTimeToLive. With a
        /// value of 0, the double division gives Infinity or NaN.
        /// </summary>
        private long interval = 0;
        String separator = " ";

        public  RedisDataBaseModel(long interval) {
            this.interval = interval;
        }

        public void setExpiredKeys(double expiredKeys)
        {
            this.expiredKeys = expiredKeys;
        }

        public void setTotalKeys(double totalKeys)
        {
            this.totalKeys = totalKeys;
        }

        public void setAvgTimeToLive(double avgTimeToLive)
        {
            // For example, 9000 with an interval of 3 stores 3000.
            this.avgTimeToLive = avgTimeToLive / interval;
        }

        public void setDbSize(double dbSize)
        {
            this.dbSize = dbSize;
        }

        public String toString()
        {
            return "RedisDataBaseModel [expiredKeys=" + expiredKeys + ", totalKeys=" + totalKeys + ", avgTimeToLive=" + avgTimeToLive + ", dbSize=" + dbSize + "]";
        }

        public String fmtDouble(double val)
        {
            if (val < 0) {
			    val = 0;
            }
		    // "0.###" keeps up to three decimals and drops trailing zeros: 2.50 gives "2.5",
		    // 1.23456 gives "1.235", and 7 gives "7".
		    return val.ToString("0.###");
	    }

        public String printResult(bool isVersion)
        {
            // With true, dbSize is added as a fourth value, for example "10 2 3000 5\n". With
            // false, dbSize is left out. Both forms end with a newline.
            if (isVersion)
		        return fmtDouble(totalKeys) + separator + fmtDouble(expiredKeys) + separator + fmtDouble(avgTimeToLive) + separator + fmtDouble(dbSize) + "\n";
            else {
                return fmtDouble(totalKeys) + separator + fmtDouble(expiredKeys) + separator + fmtDouble(avgTimeToLive) + "\n";
            }
        }
    }
}

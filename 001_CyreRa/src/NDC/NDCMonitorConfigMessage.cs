/*
 * Holds a monitor configuration response: the progress interval and the list of monitor
 * parameters, plus the test run, partition and server info fields inherited from
 * NDCTestResponseMessage. The constructor sets only the server info, so the interval stays 0 and
 * the list stays null until their setters run.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{
    public class NDCMonitorConfigMessage : NDCTestResponseMessage
    {
        private long progressInterval;
        private List<MonParameters> monitorList;

        public NDCMonitorConfigMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        public virtual long getProgressInterval()
        {
            return progressInterval;
        }

        public virtual void setProgressInterval(long progressInterval)
        {
            this.progressInterval = progressInterval;
        }

        public virtual List<MonParameters> getMonitorList()
        {
            return monitorList;
        }

        public virtual void setMonitorList(List<MonParameters> monitorList)
        {
            this.monitorList = monitorList;
        }

        public override string ToString()
        {
            // ndcServerInfo.ToString() throws if the server info is null. A non-null list prints
            // its type name, not its items.
            return "NDCMonitorConfigMessage [Progress Interval=" + progressInterval + ", Monitor List=" + monitorList + ", Test Run=" + testRun + ", Partition Id=" + partitionId + ", " + ndcServerInfo.ToString() + "]";
        }
    }
}

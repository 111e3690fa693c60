/*
 * Test response message naming which monitor ends: monitorID is "NA" and the all-monitors flag is
 * false until set. The constructor only stores the server info. testRun, partitionId and result
 * come from NDCTestResponseMessage and appear in ToString, which calls ndcServerInfo.ToString()
 * and so needs a non-null server info.
 */
using System;

namespace CyreRa
{
    public class NDCEndMonitorMessage : NDCTestResponseMessage
    {
        internal String monitorID = "NA";

        internal bool isAllEndMonitor_Renamed = false;

        public NDCEndMonitorMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        public virtual String getMonitorID()
        {
            return monitorID;
        }

        public virtual void setMonitorID(String monitorID)
        {
            this.monitorID = monitorID;
        }

        public virtual bool isAllEndMonitor()
        {
            return isAllEndMonitor_Renamed;
        }

        public virtual void setAllEndMonitor(bool isAllEndMonitor)
        {
            this.isAllEndMonitor_Renamed = isAllEndMonitor;
        }


        public override String ToString()
        {
            return "NDCEndMonitorMessage [monitorID=" + monitorID + ", isAllEndMonitor=" + isAllEndMonitor_Renamed + ", testRun=" + testRun + ", partitionId=" + partitionId + ", result=" + result + ", " + ndcServerInfo.ToString() + "]";
        }
    }
}

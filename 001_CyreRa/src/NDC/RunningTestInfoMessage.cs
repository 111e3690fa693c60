using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Running test information message (type 7): the test runs still running at the NDC,
    /// each as "TestRun_PartitionId", the key the running test map of TestRunObserver uses.
    /// </summary>
    public class RunningTestInfoMessage : NDCResponseMessage
    {
        private List<String> runningTestList = new List<String>();

        public RunningTestInfoMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        public List<String> getRunningTestList()
        {
            return runningTestList;
        }

        public void setRunningTestList(List<String> runningTestList)
        {
            this.runningTestList = runningTestList;
        }

        public override String ToString()
        {
            return "RunningTestInfoMessage [Running Tests=" + String.Join(",", runningTestList) + ", " + (ndcServerInfo != null ? ndcServerInfo.ToString() : null) + "]";
        }
    }
}

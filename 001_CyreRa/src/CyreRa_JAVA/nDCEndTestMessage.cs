/*
 * Test response message built from server info alone; ToString prints the inherited testRun and
 * partitionId with ndcServerInfo.ToString().
 */
using System;

namespace CyreRa
{
    public class NDCEndTestMessage : NDCTestResponseMessage
    {
        public NDCEndTestMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        public override String ToString()
        {
            return "NDCEndTestMessage [Test Run= " + testRun + ", Partition Id=" + partitionId + ", " + ndcServerInfo.ToString() + "]";
        }
    }
}

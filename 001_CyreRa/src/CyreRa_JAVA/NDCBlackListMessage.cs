using System;

namespace CyreRa
{
    /// <summary>
    /// Response carrying retry settings; ndcServerInfo is an inherited field.
    /// </summary>
    class NDCBlackListMessage : NDCResponseMessage
    {

        private int maxRetry = -1;
        private long retryInterval = -1;
        /// <summary>
        /// sbyte, so the mode is limited to the range -128 to 127.
        /// </summary>
        private sbyte clusterMode = -1;

        /// <summary>
        /// Generate black list message object that contains NDCServerInfo for current NDC Server, 
        /// maxRetry to indicate number of more retry attempts from JVM to NDC Server before consider it as down,
        /// retryInterval to indicate retry time interval in seconds from Monitor JVM to NDC Server and,
        /// clusterMode to indicate NDC Server will move to CLUSTER mode or SLAVE mode.
        /// </summary>
        public NDCBlackListMessage(NDCServerInfo ndcServerInfo, int maxRetry, long retryInterval, sbyte clusterMode)
        {
            this.ndcServerInfo = ndcServerInfo;
            this.maxRetry = maxRetry;
            this.clusterMode = clusterMode;
            this.retryInterval = retryInterval;
        }

        public int getMaxRetry()
        {
            return maxRetry;
        }

        public void setMaxRetry(int maxRetry)
        {
            this.maxRetry = maxRetry;
        }

        public long getRetryInterval()
        {
            return retryInterval;
        }

        public void setRetryInterval(long retryInterval)
        {
            this.retryInterval = retryInterval;
        }

        public sbyte getClusterMode()
        {
            return clusterMode;
        }

        public void setClusterMode(sbyte clusterMode)
        {
            this.clusterMode = clusterMode;
        }

        /// <summary>
        /// Java-style name, not an override of Object.ToString, and it leaves out ndcServerInfo.
        /// </summary>
        public String toString()
        {
            return "NDCBlackListMessage [maxRetry=" + maxRetry + ", retryInterval=" + retryInterval + ", clusterMode=" + clusterMode + "]";
        }

    }
}

using System;

namespace CyreRa
{
    class NDCRerouteConnMessage : NDCResponseMessage
    {

        private String reRouteNDChost;
        private int reRouteNDCPort = -1;
        private String reRouteProtocol;
        private int maxRetryCount = -1;
        private long retryInterval = -1;
        private sbyte clusterMode = -1;

        /// <summary>
        /// Generate reroute connection message object that contains NDCServerInfo for current NDC Server,
        /// host, port and protocol (TCP, WS, WSS) of the NDC Server the agent has to connect (assigned NDC),
        /// maxRetryCount to indicate number of retry attempts to the assigned NDC before consider it as down,
        /// retryInterval to indicate retry time interval in milliseconds and,
        /// clusterMode to indicate NDC Server will move to CLUSTER mode (1) or SLAVE mode (0), -1 when not sent.
        /// </summary>
        public NDCRerouteConnMessage(NDCServerInfo ndcServerInfo, String reRouteNDChost, int reRouteNDCPort, String reRouteProtocol)
        {
            this.ndcServerInfo = ndcServerInfo;
            this.reRouteNDChost = reRouteNDChost;
            this.reRouteNDCPort = reRouteNDCPort;
            this.reRouteProtocol = reRouteProtocol;
        }

        public String getReRouteNDChost()
        {
            return reRouteNDChost;
        }

        public int getReRouteNDCPort()
        {
            return reRouteNDCPort;
        }

        public String getReRouteProtocol()
        {
            return reRouteProtocol;
        }

        public int getMaxRetryCount()
        {
            return maxRetryCount;
        }

        public void setMaxRetryCount(int maxRetryCount)
        {
            this.maxRetryCount = maxRetryCount;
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

        public override String ToString()
        {
            return "NDCRerouteConnMessage [reRouteNDChost=" + reRouteNDChost + ", reRouteNDCPort=" + reRouteNDCPort + ", reRouteProtocol=" + reRouteProtocol
                + ", maxRetryCount=" + maxRetryCount + ", retryInterval=" + retryInterval + ", clusterMode=" + clusterMode + "]";
        }
    }
}

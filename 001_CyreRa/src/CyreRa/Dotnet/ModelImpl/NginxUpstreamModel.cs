using System;
using System.Text;
using CyreRa.common;

namespace CyreRa
{
    // Data of one peer of an nginx Plus upstream (statsType upstream): one vector per upstream and server.
    // backUpStatus 1 backup server, 2 not; serverStatus 1 up, 2 draining, 3 down, 4 unavail, 5 unhealthy;
    // lastCheckServerStatus 1 last health check passed, 2 failed. Throughputs in KB per second.
    public class NginxUpstreamModel : NginxModel
    {
        private long activeConn = 0;
        private double requestsPerSec = 0;
        private double transmittedThroughput = 0;
        private double receivedThroughput = 0;
        private double failedReqPerSec = 0;
        private double serverUnavailPerSec = 0;
        private int backUpStatus = 0;
        private int serverStatus = 0;
        private double response1XXPerSec = 0;
        private double response2XXPerSec = 0;
        private double response3XXPerSec = 0;
        private double response4XXPerSec = 0;
        private double response5XXPerSec = 0;
        private double responsePerSec = 0;
        private double healthCheckReqPerSec = 0;
        private double failedHealthCheckReqPerSec = 0;
        private double unhealhtyServerOccurancePerSec = 0;
        private int lastCheckServerStatus = 0;
        private String separator = " ";

        public NginxUpstreamModel()
        {
        }

        public void setActiveConn(long activeConn)
        {
            this.activeConn = activeConn;
        }

        public void setRequestsPerSec(double requestsPerSec)
        {
            this.requestsPerSec = requestsPerSec;
        }

        public void setTransmittedThroughput(double transmittedThroughput)
        {
            this.transmittedThroughput = transmittedThroughput;
        }

        public void setReceivedThroughput(double receivedThroughput)
        {
            this.receivedThroughput = receivedThroughput;
        }

        public void setFailedReqPerSec(double failedReqPerSec)
        {
            this.failedReqPerSec = failedReqPerSec;
        }

        public void setServerUnavailPerSec(double serverUnavailPerSec)
        {
            this.serverUnavailPerSec = serverUnavailPerSec;
        }

        public void setBackUpStatus(int backUpStatus)
        {
            this.backUpStatus = backUpStatus;
        }

        public void setServerStatus(int serverStatus)
        {
            this.serverStatus = serverStatus;
        }

        public void setResponse1XXPerSec(double response1XXPerSec)
        {
            this.response1XXPerSec = response1XXPerSec;
        }

        public void setResponse2XXPerSec(double response2XXPerSec)
        {
            this.response2XXPerSec = response2XXPerSec;
        }

        public void setResponse3XXPerSec(double response3XXPerSec)
        {
            this.response3XXPerSec = response3XXPerSec;
        }

        public void setResponse4XXPerSec(double response4XXPerSec)
        {
            this.response4XXPerSec = response4XXPerSec;
        }

        public void setResponse5XXPerSec(double response5XXPerSec)
        {
            this.response5XXPerSec = response5XXPerSec;
        }

        public void setResponsePerSec(double responsePerSec)
        {
            this.responsePerSec = responsePerSec;
        }

        public void setHealthCheckReqPerSec(double healthCheckReqPerSec)
        {
            this.healthCheckReqPerSec = healthCheckReqPerSec;
        }

        public void setFailedHealthCheckReqPerSec(double failedHealthCheckReqPerSec)
        {
            this.failedHealthCheckReqPerSec = failedHealthCheckReqPerSec;
        }

        public void setUnhealhtyServerOccurancePerSec(double unhealhtyServerOccurancePerSec)
        {
            this.unhealhtyServerOccurancePerSec = unhealhtyServerOccurancePerSec;
        }

        public void setLastCheckServerStatus(int lastCheckServerStatus)
        {
            this.lastCheckServerStatus = lastCheckServerStatus;
        }

        private String fmt(double val)
        {
            return CmonUtils.fmtDouble(val);
        }

        /// <summary>
        /// Values space separated, in the order the monitor sets them, ending in a new line
        /// </summary>
        public String printResult()
        {
            StringBuilder result = new StringBuilder();
            result.Append(activeConn);
            result.Append(separator).Append(fmt(requestsPerSec));
            result.Append(separator).Append(fmt(transmittedThroughput));
            result.Append(separator).Append(fmt(receivedThroughput));
            result.Append(separator).Append(fmt(failedReqPerSec));
            result.Append(separator).Append(fmt(serverUnavailPerSec));
            result.Append(separator).Append(backUpStatus);
            result.Append(separator).Append(serverStatus);
            result.Append(separator).Append(fmt(response1XXPerSec));
            result.Append(separator).Append(fmt(response2XXPerSec));
            result.Append(separator).Append(fmt(response3XXPerSec));
            result.Append(separator).Append(fmt(response4XXPerSec));
            result.Append(separator).Append(fmt(response5XXPerSec));
            result.Append(separator).Append(fmt(responsePerSec));
            result.Append(separator).Append(fmt(healthCheckReqPerSec));
            result.Append(separator).Append(fmt(failedHealthCheckReqPerSec));
            result.Append(separator).Append(fmt(unhealhtyServerOccurancePerSec));
            result.Append(separator).Append(lastCheckServerStatus);
            result.Append("\n");
            return result.ToString();
        }

        /// <summary>
        /// Resets the values before the next sample is parsed into this model
        /// </summary>
        public void clear()
        {
            activeConn = 0;
            requestsPerSec = 0;
            transmittedThroughput = 0;
            receivedThroughput = 0;
            failedReqPerSec = 0;
            serverUnavailPerSec = 0;
            backUpStatus = 0;
            serverStatus = 0;
            response1XXPerSec = 0;
            response2XXPerSec = 0;
            response3XXPerSec = 0;
            response4XXPerSec = 0;
            response5XXPerSec = 0;
            responsePerSec = 0;
            healthCheckReqPerSec = 0;
            failedHealthCheckReqPerSec = 0;
            unhealhtyServerOccurancePerSec = 0;
            lastCheckServerStatus = 0;
        }

        public override String ToString()
        {
            return "NginxUpstreamModel [activeConn=" + activeConn + ", requestsPerSec=" + requestsPerSec + ", transmittedThroughput=" + transmittedThroughput + ", receivedThroughput=" + receivedThroughput
                + ", failedReqPerSec=" + failedReqPerSec + ", serverUnavailPerSec=" + serverUnavailPerSec + ", backUpStatus=" + backUpStatus + ", serverStatus=" + serverStatus
                + ", response1XXPerSec=" + response1XXPerSec + ", response2XXPerSec=" + response2XXPerSec + ", response3XXPerSec=" + response3XXPerSec + ", response4XXPerSec=" + response4XXPerSec
                + ", response5XXPerSec=" + response5XXPerSec + ", responsePerSec=" + responsePerSec + ", healthCheckReqPerSec=" + healthCheckReqPerSec + ", failedHealthCheckReqPerSec=" + failedHealthCheckReqPerSec
                + ", unhealhtyServerOccurancePerSec=" + unhealhtyServerOccurancePerSec + ", lastCheckServerStatus=" + lastCheckServerStatus + "]";
        }
    }
}

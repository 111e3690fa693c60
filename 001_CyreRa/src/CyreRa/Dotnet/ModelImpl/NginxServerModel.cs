using System;
using System.Text;
using CyreRa.common;

namespace CyreRa
{
    // Data of nginx (open source) stub_status: one vector (custom_monitor) per sample.
    // accepted / handled are the server's running totals, requestPerSec the requests of the last interval per second,
    // requestPerConnection total requests per accepted connection, droppedConnections dropped connections per second.
    // With version the two percentages (waiting idle connections, dropped connections) are added.
    public class NginxServerModel : NginxModel
    {
        private long activeConnections = 0;
        private double acceptedConnection = 0;
        private double handledConnection = 0;
        private double requestCount = 0;
        private double requestPerSec = 0;
        private long requestReading = 0;
        private long requestWritting = 0;
        private long requestWaiting = 0;
        private double requestPerConnection = 0;
        private long idleConnection = 0;
        private double droppedConnections = 0;
        private double waitingIdleConnPct = 0;
        private double droppedConnPct = 0;
        private bool version;
        private String separator = " ";

        public NginxServerModel(bool version)
        {
            this.version = version;
        }

        public long getActiveConnections()
        {
            return activeConnections;
        }

        public void setActiveConnections(long activeConnections)
        {
            this.activeConnections = activeConnections;
        }

        public double getAcceptedConnection()
        {
            return acceptedConnection;
        }

        public void setAcceptedConnection(double acceptedConnection)
        {
            this.acceptedConnection = acceptedConnection;
        }

        public double getHandledConnection()
        {
            return handledConnection;
        }

        public void setHandledConnection(double handledConnection)
        {
            this.handledConnection = handledConnection;
        }

        public double getRequestCount()
        {
            return requestCount;
        }

        public void setRequestCount(double requestCount)
        {
            this.requestCount = requestCount;
        }

        public void setRequestPerSec(double requestPerSec)
        {
            this.requestPerSec = requestPerSec;
        }

        public long getRequestReading()
        {
            return requestReading;
        }

        public void setRequestReading(long requestReading)
        {
            this.requestReading = requestReading;
        }

        public long getRequestWritting()
        {
            return requestWritting;
        }

        public void setRequestWritting(long requestWritting)
        {
            this.requestWritting = requestWritting;
        }

        public void setRequestWaiting(long requestWaiting)
        {
            this.requestWaiting = requestWaiting;
        }

        public void setRequestPerConnection(double requestPerConnection)
        {
            this.requestPerConnection = requestPerConnection;
        }

        public long getIdleConnection()
        {
            return idleConnection;
        }

        public void setIdleConnection(long idleConnection)
        {
            this.idleConnection = idleConnection;
        }

        public void setDroppedConnections(double droppedConnections)
        {
            this.droppedConnections = droppedConnections;
        }

        public void setWaitingIdleConnPct(double waitingIdleConnPct)
        {
            this.waitingIdleConnPct = waitingIdleConnPct;
        }

        public void setDroppedConnPct(double droppedConnPct)
        {
            this.droppedConnPct = droppedConnPct;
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
            result.Append(activeConnections);
            result.Append(separator).Append(fmt(acceptedConnection));
            result.Append(separator).Append(fmt(handledConnection));
            result.Append(separator).Append(fmt(requestPerSec));
            result.Append(separator).Append(requestReading);
            result.Append(separator).Append(requestWritting);
            result.Append(separator).Append(requestWaiting);
            result.Append(separator).Append(fmt(requestPerConnection));
            result.Append(separator).Append(idleConnection);
            result.Append(separator).Append(fmt(droppedConnections));
            if (version)
            {
                result.Append(separator).Append(fmt(waitingIdleConnPct));
                result.Append(separator).Append(fmt(droppedConnPct));
            }
            result.Append("\n");
            return result.ToString();
        }

        /// <summary>
        /// Resets the values before the next sample is parsed into this model
        /// </summary>
        public void clear()
        {
            activeConnections = 0;
            acceptedConnection = 0;
            handledConnection = 0;
            requestCount = 0;
            requestPerSec = 0;
            requestReading = 0;
            requestWritting = 0;
            requestWaiting = 0;
            requestPerConnection = 0;
            idleConnection = 0;
            droppedConnections = 0;
            waitingIdleConnPct = 0;
            droppedConnPct = 0;
        }

        public override String ToString()
        {
            return "NginxServerModel [activeConnections=" + activeConnections + ", acceptedConnection=" + acceptedConnection + ", handledConnection=" + handledConnection + ", requestCount=" + requestCount
                + ", requestPerSec=" + requestPerSec + ", requestReading=" + requestReading + ", requestWritting=" + requestWritting + ", requestWaiting=" + requestWaiting
                + ", requestPerConnection=" + requestPerConnection + ", idleConnection=" + idleConnection + ", droppedConnections=" + droppedConnections + ", waitingIdleConnPct=" + waitingIdleConnPct
                + ", droppedConnPct=" + droppedConnPct + "]";
        }
    }
}

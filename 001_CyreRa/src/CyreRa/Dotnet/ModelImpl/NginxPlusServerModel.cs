using System;
using System.Text;
using CyreRa.common;

namespace CyreRa
{
    // Data of nginx Plus connections and requests (statsType serverPlus): one vector (custom_monitor) per sample.
    // With version the waiting idle connection percentage is added.
    public class NginxPlusServerModel : NginxModel
    {
        private double acceptedConnPerSec = 0;
        private double droppedConnPerSec = 0;
        private long activeConnection = 0;
        private long idleConnection = 0;
        private double requestPerSec = 0;
        private double reqPerConn = 0;
        private double waitingIdleConnPct = 0;
        private bool version;
        private String separator = " ";

        public NginxPlusServerModel(bool version)
        {
            this.version = version;
        }

        public void setAcceptedConnPerSec(double acceptedConnPerSec)
        {
            this.acceptedConnPerSec = acceptedConnPerSec;
        }

        public void setDroppedConnPerSec(double droppedConnPerSec)
        {
            this.droppedConnPerSec = droppedConnPerSec;
        }

        public long getActiveConnection()
        {
            return activeConnection;
        }

        public void setActiveConnection(long activeConnection)
        {
            this.activeConnection = activeConnection;
        }

        public long getIdleConnection()
        {
            return idleConnection;
        }

        public void setIdleConnection(long idleConnection)
        {
            this.idleConnection = idleConnection;
        }

        public void setRequestPerSec(double requestPerSec)
        {
            this.requestPerSec = requestPerSec;
        }

        public void setReqPerConn(double reqPerConn)
        {
            this.reqPerConn = reqPerConn;
        }

        public void setWaitingIdleConnPct(double waitingIdleConnPct)
        {
            this.waitingIdleConnPct = waitingIdleConnPct;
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
            result.Append(fmt(acceptedConnPerSec));
            result.Append(separator).Append(fmt(droppedConnPerSec));
            result.Append(separator).Append(activeConnection);
            result.Append(separator).Append(idleConnection);
            result.Append(separator).Append(fmt(requestPerSec));
            result.Append(separator).Append(fmt(reqPerConn));
            if (version)
            {
                result.Append(separator).Append(fmt(waitingIdleConnPct));
            }
            result.Append("\n");
            return result.ToString();
        }

        /// <summary>
        /// Resets the values before the next sample is parsed into this model
        /// </summary>
        public void clear()
        {
            acceptedConnPerSec = 0;
            droppedConnPerSec = 0;
            activeConnection = 0;
            idleConnection = 0;
            requestPerSec = 0;
            reqPerConn = 0;
            waitingIdleConnPct = 0;
        }

        public override String ToString()
        {
            return "NginxPlusServerModel [acceptedConnPerSec=" + acceptedConnPerSec + ", droppedConnPerSec=" + droppedConnPerSec + ", activeConnection=" + activeConnection + ", idleConnection=" + idleConnection
                + ", requestPerSec=" + requestPerSec + ", reqPerConn=" + reqPerConn + ", waitingIdleConnPct=" + waitingIdleConnPct + "]";
        }
    }
}

using System;
using System.Text;
using CyreRa.common;

namespace CyreRa
{
    // Data of one nginx Plus server zone (statsType serverzone): one vector per zone.
    // Throughputs in KB per second.
    public class NginxServerZoneModel : NginxModel
    {
        private double response1XXPerSec = 0;
        private double response2XXPerSec = 0;
        private double response3XXPerSec = 0;
        private double response4XXPerSec = 0;
        private double response5XXPerSec = 0;
        private double responsePerSec = 0;
        private double recievedThroughput = 0;
        private double requestPerSec = 0;
        private double transmittedThroughput = 0;
        private double discardedRequestPerSec = 0;
        private long currentRequest = 0;
        private String separator = " ";

        public NginxServerZoneModel()
        {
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

        public void setRecievedThroughput(double recievedThroughput)
        {
            this.recievedThroughput = recievedThroughput;
        }

        public void setRequestPerSec(double requestPerSec)
        {
            this.requestPerSec = requestPerSec;
        }

        public void setTransmittedThroughput(double transmittedThroughput)
        {
            this.transmittedThroughput = transmittedThroughput;
        }

        public void setDiscardedRequestPerSec(double discardedRequestPerSec)
        {
            this.discardedRequestPerSec = discardedRequestPerSec;
        }

        public void setCurrentRequest(long currentRequest)
        {
            this.currentRequest = currentRequest;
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
            result.Append(fmt(response1XXPerSec));
            result.Append(separator).Append(fmt(response2XXPerSec));
            result.Append(separator).Append(fmt(response3XXPerSec));
            result.Append(separator).Append(fmt(response4XXPerSec));
            result.Append(separator).Append(fmt(response5XXPerSec));
            result.Append(separator).Append(fmt(responsePerSec));
            result.Append(separator).Append(fmt(recievedThroughput));
            result.Append(separator).Append(fmt(requestPerSec));
            result.Append(separator).Append(fmt(transmittedThroughput));
            result.Append(separator).Append(fmt(discardedRequestPerSec));
            result.Append(separator).Append(currentRequest);
            result.Append("\n");
            return result.ToString();
        }

        /// <summary>
        /// Resets the values before the next sample is parsed into this model
        /// </summary>
        public void clear()
        {
            response1XXPerSec = 0;
            response2XXPerSec = 0;
            response3XXPerSec = 0;
            response4XXPerSec = 0;
            response5XXPerSec = 0;
            responsePerSec = 0;
            recievedThroughput = 0;
            requestPerSec = 0;
            transmittedThroughput = 0;
            discardedRequestPerSec = 0;
            currentRequest = 0;
        }

        public override String ToString()
        {
            return "NginxServerZoneModel [response1XXPerSec=" + response1XXPerSec + ", response2XXPerSec=" + response2XXPerSec + ", response3XXPerSec=" + response3XXPerSec + ", response4XXPerSec=" + response4XXPerSec
                + ", response5XXPerSec=" + response5XXPerSec + ", responsePerSec=" + responsePerSec + ", recievedThroughput=" + recievedThroughput + ", requestPerSec=" + requestPerSec
                + ", transmittedThroughput=" + transmittedThroughput + ", discardedRequestPerSec=" + discardedRequestPerSec + ", currentRequest=" + currentRequest + "]";
        }
    }
}

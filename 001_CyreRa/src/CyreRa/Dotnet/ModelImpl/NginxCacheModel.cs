using System;
using System.Text;
using CyreRa.common;

namespace CyreRa
{
    // Data of one nginx Plus cache zone (statsType cache): one vector per cache.
    // Sizes in MB, the Avg... values in KB.
    public class NginxCacheModel : NginxModel
    {
        private double cacheSize = 0;
        private double maxCacheSize = 0;
        private double hitsPerSec = 0;
        private double avgHitResponse = 0;
        private double staleResponsesPerSec = 0;
        private double avgStaleResponse = 0;
        private double updatingResponsesPerSec = 0;
        private double avgUpdatingResponsesPerSec = 0;
        private double revalidatedResponsesPerSec = 0;
        private double avgRevalidatedDataRead = 0;
        private double missesPerSec = 0;
        private double avgMissResponse = 0;
        private double missResponsesWrittenPerSec = 0;
        private double avgMissResponseWrite = 0;
        private double expiredResponsesPerSec = 0;
        private double avgExpiredResponse = 0;
        private double expiredResponsesWrittenPerSec = 0;
        private double avgExpiredResponseWrite = 0;
        private double bypassResponsesPerSec = 0;
        private double avgBypassResponse = 0;
        private double bypassResponsesWrittenPerSec = 0;
        private double avgBypassResponseWrite = 0;
        private String separator = " ";

        public NginxCacheModel()
        {
        }

        public void setCacheSize(double cacheSize)
        {
            this.cacheSize = cacheSize;
        }

        public void setMaxCacheSize(double maxCacheSize)
        {
            this.maxCacheSize = maxCacheSize;
        }

        public void setHitsPerSec(double hitsPerSec)
        {
            this.hitsPerSec = hitsPerSec;
        }

        public void setAvgHitResponse(double avgHitResponse)
        {
            this.avgHitResponse = avgHitResponse;
        }

        public void setStaleResponsesPerSec(double staleResponsesPerSec)
        {
            this.staleResponsesPerSec = staleResponsesPerSec;
        }

        public void setAvgStaleResponse(double avgStaleResponse)
        {
            this.avgStaleResponse = avgStaleResponse;
        }

        public void setUpdatingResponsesPerSec(double updatingResponsesPerSec)
        {
            this.updatingResponsesPerSec = updatingResponsesPerSec;
        }

        public void setAvgUpdatingResponsesPerSec(double avgUpdatingResponsesPerSec)
        {
            this.avgUpdatingResponsesPerSec = avgUpdatingResponsesPerSec;
        }

        public void setRevalidatedResponsesPerSec(double revalidatedResponsesPerSec)
        {
            this.revalidatedResponsesPerSec = revalidatedResponsesPerSec;
        }

        public void setAvgRevalidatedDataRead(double avgRevalidatedDataRead)
        {
            this.avgRevalidatedDataRead = avgRevalidatedDataRead;
        }

        public void setMissesPerSec(double missesPerSec)
        {
            this.missesPerSec = missesPerSec;
        }

        public void setAvgMissResponse(double avgMissResponse)
        {
            this.avgMissResponse = avgMissResponse;
        }

        public void setMissResponsesWrittenPerSec(double missResponsesWrittenPerSec)
        {
            this.missResponsesWrittenPerSec = missResponsesWrittenPerSec;
        }

        public void setAvgMissResponseWrite(double avgMissResponseWrite)
        {
            this.avgMissResponseWrite = avgMissResponseWrite;
        }

        public void setExpiredResponsesPerSec(double expiredResponsesPerSec)
        {
            this.expiredResponsesPerSec = expiredResponsesPerSec;
        }

        public void setAvgExpiredResponse(double avgExpiredResponse)
        {
            this.avgExpiredResponse = avgExpiredResponse;
        }

        public void setExpiredResponsesWrittenPerSec(double expiredResponsesWrittenPerSec)
        {
            this.expiredResponsesWrittenPerSec = expiredResponsesWrittenPerSec;
        }

        public void setAvgExpiredResponseWrite(double avgExpiredResponseWrite)
        {
            this.avgExpiredResponseWrite = avgExpiredResponseWrite;
        }

        public void setBypassResponsesPerSec(double bypassResponsesPerSec)
        {
            this.bypassResponsesPerSec = bypassResponsesPerSec;
        }

        public void setAvgBypassResponse(double avgBypassResponse)
        {
            this.avgBypassResponse = avgBypassResponse;
        }

        public void setBypassResponsesWrittenPerSec(double bypassResponsesWrittenPerSec)
        {
            this.bypassResponsesWrittenPerSec = bypassResponsesWrittenPerSec;
        }

        public void setAvgBypassResponseWrite(double avgBypassResponseWrite)
        {
            this.avgBypassResponseWrite = avgBypassResponseWrite;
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
            result.Append(fmt(cacheSize));
            result.Append(separator).Append(fmt(maxCacheSize));
            result.Append(separator).Append(fmt(hitsPerSec));
            result.Append(separator).Append(fmt(avgHitResponse));
            result.Append(separator).Append(fmt(staleResponsesPerSec));
            result.Append(separator).Append(fmt(avgStaleResponse));
            result.Append(separator).Append(fmt(updatingResponsesPerSec));
            result.Append(separator).Append(fmt(avgUpdatingResponsesPerSec));
            result.Append(separator).Append(fmt(revalidatedResponsesPerSec));
            result.Append(separator).Append(fmt(avgRevalidatedDataRead));
            result.Append(separator).Append(fmt(missesPerSec));
            result.Append(separator).Append(fmt(avgMissResponse));
            result.Append(separator).Append(fmt(missResponsesWrittenPerSec));
            result.Append(separator).Append(fmt(avgMissResponseWrite));
            result.Append(separator).Append(fmt(expiredResponsesPerSec));
            result.Append(separator).Append(fmt(avgExpiredResponse));
            result.Append(separator).Append(fmt(expiredResponsesWrittenPerSec));
            result.Append(separator).Append(fmt(avgExpiredResponseWrite));
            result.Append(separator).Append(fmt(bypassResponsesPerSec));
            result.Append(separator).Append(fmt(avgBypassResponse));
            result.Append(separator).Append(fmt(bypassResponsesWrittenPerSec));
            result.Append(separator).Append(fmt(avgBypassResponseWrite));
            result.Append("\n");
            return result.ToString();
        }

        /// <summary>
        /// Resets the values before the next sample is parsed into this model
        /// </summary>
        public void clear()
        {
            cacheSize = 0;
            maxCacheSize = 0;
            hitsPerSec = 0;
            avgHitResponse = 0;
            staleResponsesPerSec = 0;
            avgStaleResponse = 0;
            updatingResponsesPerSec = 0;
            avgUpdatingResponsesPerSec = 0;
            revalidatedResponsesPerSec = 0;
            avgRevalidatedDataRead = 0;
            missesPerSec = 0;
            avgMissResponse = 0;
            missResponsesWrittenPerSec = 0;
            avgMissResponseWrite = 0;
            expiredResponsesPerSec = 0;
            avgExpiredResponse = 0;
            expiredResponsesWrittenPerSec = 0;
            avgExpiredResponseWrite = 0;
            bypassResponsesPerSec = 0;
            avgBypassResponse = 0;
            bypassResponsesWrittenPerSec = 0;
            avgBypassResponseWrite = 0;
        }

        public override String ToString()
        {
            return "NginxCacheModel [cacheSize=" + cacheSize + ", maxCacheSize=" + maxCacheSize + ", hitsPerSec=" + hitsPerSec + ", avgHitResponse=" + avgHitResponse
                + ", staleResponsesPerSec=" + staleResponsesPerSec + ", avgStaleResponse=" + avgStaleResponse + ", updatingResponsesPerSec=" + updatingResponsesPerSec + ", avgUpdatingResponsesPerSec=" + avgUpdatingResponsesPerSec
                + ", revalidatedResponsesPerSec=" + revalidatedResponsesPerSec + ", avgRevalidatedDataRead=" + avgRevalidatedDataRead + ", missesPerSec=" + missesPerSec + ", avgMissResponse=" + avgMissResponse
                + ", missResponsesWrittenPerSec=" + missResponsesWrittenPerSec + ", avgMissResponseWrite=" + avgMissResponseWrite + ", expiredResponsesPerSec=" + expiredResponsesPerSec + ", avgExpiredResponse=" + avgExpiredResponse
                + ", expiredResponsesWrittenPerSec=" + expiredResponsesWrittenPerSec + ", avgExpiredResponseWrite=" + avgExpiredResponseWrite + ", bypassResponsesPerSec=" + bypassResponsesPerSec + ", avgBypassResponse=" + avgBypassResponse
                + ", bypassResponsesWrittenPerSec=" + bypassResponsesWrittenPerSec + ", avgBypassResponseWrite=" + avgBypassResponseWrite + "]";
        }
    }
}

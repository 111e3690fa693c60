using System;
using System.Collections.Generic;
using System.Text;

/**
 * One vector (one row) of a DB monitor sample: the values by metric destination index.
 */
namespace CyreRa.dbmonitors
{
    public class DBDataModel
    {
        private String className = "DBDataModel";

        private string monType;
        private string statsType;
        private string seperator = " ";
        private CmonLogger cmonLogger;
        private int debugLevel;
        private List<DBMetricInfo> metricList;

        // destination index -> value sent
        private Dictionary<int, string> dataMap = new Dictionary<int, string>();

        // destination index -> value read, for the metrics computed between two samples (diff / rate)
        private Dictionary<int, string> rawDataMap = new Dictionary<int, string>();

        public DBDataModel(string monType, string statsType, string seperator, CmonLogger cmonLogger, int debugLevel, List<DBMetricInfo> metricList)
        {
            this.monType = monType;
            this.statsType = statsType;
            if (seperator != null && seperator.Length > 0)
            {
                this.seperator = seperator;
            }
            this.cmonLogger = cmonLogger;
            this.debugLevel = debugLevel;
            this.metricList = metricList;
        }

        public List<DBMetricInfo> getMetricList()
        {
            return metricList;
        }

        public Dictionary<int, string> getDataMap()
        {
            return dataMap;
        }

        public int getDatMapSize()
        {
            return dataMap.Count;
        }

        public string getDataByIndex(int index)
        {
            string data = null;
            if (!dataMap.TryGetValue(index, out data))
            {
                data = null;
            }
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "getDataByIndex", monType, statsType, "index = " + index + ", data = " + data);
            }
            return data;
        }

        public void setData(int index, string data, string altVal)
        {
            string methodName = "setData";
            if (debugLevel >= CmonLogger.DEV_LEVEL)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "Method Called. [ID, Data, AlternateValue] = [" + index + ", " + data + ", " + altVal + "]");
            }

            try
            {
                if (data == null || data.Trim().Length == 0 || data.Trim().Equals("null", StringComparison.CurrentCultureIgnoreCase))
                {
                    data = (altVal != null && altVal.Length > 0) ? altVal : DBConstants.NAN;
                }
                dataMap[index] = data;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Error in setting data in map - " + e);
            }
        }

        public string getRawData(int index)
        {
            string data = null;
            if (!rawDataMap.TryGetValue(index, out data))
            {
                data = null;
            }
            return data;
        }

        public void setRawData(int index, string data)
        {
            rawDataMap[index] = data;
        }

        /**
         * Values joined by the data seperator, in destination order (1..n), skipping the metrics not published.
         */
        public string printResult()
        {
            string methodName = "printResult";
            try
            {
                StringBuilder outputBuf = new StringBuilder();
                int maxIndex = 0;
                foreach (int index in dataMap.Keys)
                {
                    if (index > maxIndex)
                    {
                        maxIndex = index;
                    }
                }

                for (int i = 1; i <= maxIndex; i++)
                {
                    DBMetricInfo metricInfo = null;
                    if (metricList != null)
                    {
                        foreach (DBMetricInfo metric in metricList)
                        {
                            if (metric.getDestID() == i)
                            {
                                metricInfo = metric;
                                break;
                            }
                        }
                    }

                    if (metricInfo != null && !metricInfo.isPublishMetric())
                    {
                        continue;
                    }

                    string data = null;
                    if (dataMap.TryGetValue(i, out data))
                    {
                        outputBuf.Append(data.Trim()).Append(seperator);
                    }
                    else if (metricInfo != null)
                    {
                        string altVal = metricInfo.getAlternateVal();
                        outputBuf.Append((altVal != null && altVal.Length > 0) ? altVal : DBConstants.NAN).Append(seperator);
                    }
                }

                string outputString = outputBuf.ToString();
                if (!seperator.Equals(" ") && outputString.EndsWith(seperator))
                {
                    outputString = outputString.Substring(0, outputString.Length - seperator.Length);
                }

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "Data - " + outputString);
                }
                return outputString;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Error in getting data from dataMap, Exception - " + e);
                return null;
            }
        }

        public override string ToString()
        {
            return "DBDataModel [monType=" + monType + ", statsType=" + statsType + ", seperator=" + seperator + ", dataMap size=" + dataMap.Count + "]";
        }
    }
}

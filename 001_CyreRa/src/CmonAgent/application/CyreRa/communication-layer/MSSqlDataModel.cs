using System;
using System.Collections.Generic;
using System.Text;

namespace CyreRa
{
    /// <summary>
    /// One result row: values keyed by destination ID, printed in ID order with a comma separator,
    /// or a space for the stats types listed in the constructor.
    /// </summary>
    public class MSSqlDataModel
    {
        private String className = "MSSqlDataModel";

        private string statsType;
        public Dictionary<int, String> dataMap = new Dictionary<int, String>();
        private List<MSSQLMetricMetaData> mertricList;
        private MSSQLMetricMetaData serverMetricList;
        private CmonLogger cmonLogger;
        private int debugLevel;
        string seperator = ",";

        public MSSqlDataModel(string statsType, List<MSSQLMetricMetaData> mertricList, MSSQLMetricMetaData serverMetricList, CmonLogger cmonLogger, int debugLevel)
        {
            this.serverMetricList = serverMetricList;
            this.statsType = statsType;
            this.mertricList = mertricList;
            this.cmonLogger = cmonLogger;
            this.debugLevel = debugLevel;
            if (statsType.Equals(TalvaRen.MSSQL_LOG_SPACE_STATS, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_SERVICE_UPTIME_STATS, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_TEMB_DB_STATS_MON, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_PERF_STATS, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_SERVER_STATS, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_SERVER_STATS_REAL_TIME, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_SERVER_CONFIGURATION_STATS, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_SQL_DB_CONNECTION_STATS, StringComparison.CurrentCultureIgnoreCase) || statsType.Equals(TalvaRen.MSSQL_TABLE_SPACE_STATS, StringComparison.CurrentCultureIgnoreCase))
            {
                seperator = " ";
            }
        }


        public int getDataMapSize()
        {
            return dataMap.Count;
        }

        /// <summary>
        /// Requires IDs contiguous from 1. With IDs 1, 2 and 4 the count is 3, the lookup of 3
        /// throws and null is returned.
        /// </summary>
        public String printResult()
        {
            try
            {
                StringBuilder outputBuf = new StringBuilder();
                int dataMapSize = dataMap.Count;

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "printResult", "Method Called. DataMap Size = " + dataMapSize);
                }

                for (int i = 1; i <= dataMapSize; i++)
                {
                    // Trim would throw on null, but setDataMap never stores null.
                    string data = dataMap[i].Trim();
                    // Set value of the metric in the buffer.
                    if (mertricList != null)
                    {
                        foreach (MSSQLMetricMetaData metricInfo in mertricList)
                        {
                            if (metricInfo.getDesinationID() == i)
                            {
                                // Stops at the first metric with this ID, so a second metric
                                // sharing it is never consulted.
                                if (!metricInfo.getPublishMetric())
                                {
                                    break;
                                }
                                outputBuf.Append(data).Append(seperator);
                                break;
                            }
                        }

                    }
                    if (serverMetricList != null)
                    {
                        if (serverMetricList.getDesinationID() == i)
                        {
                            if (serverMetricList.getPublishMetric())
                            {
                                outputBuf.Append(data).Append(seperator);
                            }
                        }
                    }

                    // For real-time server stats every value except ID 1 is appended as well,
                    // regardless of metric metadata.
                    if (statsType.Equals(TalvaRen.MSSQL_SERVER_STATS_REAL_TIME, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (i != 1)
                        {
                            outputBuf.Append(data).Append(seperator);
                        }

                    }
                }
                string outputString = outputBuf.ToString();

                // Only the comma form has its trailing separator removed, so a space-separated
                // result keeps a trailing space. An empty comma result throws here and yields
                // null.
                if(seperator.Equals(","))
                outputString = outputString.Substring(0, outputString.Length - 1);

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "printResult", "Data sending to netstorm - " + outputString);
                }
                return outputString;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "printResult", "Error in gettin data from dataMap for statstype - " + statsType + ", Exception - " + e);
                return null;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an ID that was never set.
        /// </summary>
        public string getDataByIndex(int index)
        {
            string data = dataMap[index];
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorDebugLog(className, "getDataByVal ", " index = " + index + " data = " + data);
            return data;
        }

        /// <summary>
        /// Null is stored as "NaN"; setting an existing ID replaces its value.
        /// </summary>
        public void setDataMap(int graphID, String data)
        {
            if (debugLevel >= CmonLogger.DEV_LEVEL)
            {
                cmonLogger.monitorInfoLog(className, "setDataMap", "Method Called. [ID, Data] = [" + graphID + ", " + data + "]");
            }

            try
            {
                String existinfData = null;

                if (!dataMap.TryGetValue(graphID, out existinfData))
                {
                    if (data != null)
                        dataMap.Add(graphID, data);
                    else
                        dataMap.Add(graphID, "NaN");
                }
                else
                {
                    if (data != null)
                        dataMap[graphID] = data;
                    else
                        dataMap[graphID] = "NaN";
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "setDataMap", "Error in setting data in map - " + e);
            }
        }
    }
}

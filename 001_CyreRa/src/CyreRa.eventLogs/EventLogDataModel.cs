/*
 * Holds one record's values, keyed by destination index, and turns them into a space-separated
 * output line. The metric metadata list decides which values the output line includes and which
 * are cleared afterwards. setData stores or overwrites a value, getDataByIndex reads one back, and
 * printResult builds the line from the stored values. Both printResult and setData change the
 * stored map, so call order affects later output. Exceptions are logged through cmonLogger and
 * never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CyreRa.eventLogs
{
    class EventLogDataModel
    {

        /// <summary>
        /// Metadata for each metric; matched against map keys through getDestinationID. When this
        /// is null, printResult returns an empty string.
        /// </summary>
        private List<EventLogsMetricMetaData> metricList;
        private CmonLogger cmonLogger;
        private int debugLevel;
        private String className = "EventLogDataModel";
        /// <summary>
        /// Destination index to current value. Each key occurs once, so a later setData on the same
        /// index replaces the value.
        /// </summary>
        private Dictionary<int, String> dataMap = new Dictionary<int, String>();


        public EventLogDataModel(List<EventLogsMetricMetaData> metricList, CmonLogger cmonLogger, int debugLevel)
        {
            this.metricList = metricList;
            this.cmonLogger = cmonLogger;
            this.debugLevel = debugLevel;
        }

        /// <summary>
        /// Walks the keys in ascending order and, for each key, checks every metric whose
        /// destination ID matches it. For example, with map {1:" a ", 2:"5"}, metric 1 published
        /// and metric 2 published with reset, and vectorOccurCount 2, the result is "a 5 " (with a
        /// trailing space) and key 2 then holds "0".
        /// </summary>
        public String printResult(int vectorOccurCount)
        {
            try
            {
                StringBuilder result = new StringBuilder();
                foreach (int i in dataMap.Keys.OrderBy(k => k).ToList())
                {
                    // Trims the stored value in place, so the map keeps the trimmed text after
                    // this call. A null value stays null, and Append then adds only the separator.
                    dataMap[i] = dataMap[i]?.Trim();
                    if (metricList != null)
                    { // if non null
                        foreach (EventLogsMetricMetaData metricData in metricList)
                        {
                            if (metricData.getDestinationID() == i && metricData.getPublishMetric())
                            {
                                result.Append(dataMap[i]).Append(" ");
                            }

                            // The reset runs after the append for the same metric, so this call
                            // still outputs the real value and the next call outputs "0". A count
                            // below 2 never resets anything.
                            if (vectorOccurCount >= 2 && metricData.getDestinationID() == i && metricData.getResetValue())
                            {
                                dataMap[i] = "0";
                            }
                        }
                    }
                }
                return result.ToString();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in forming data string - " + e);
                // Callers receive null, not a partial string, when an exception occurs.
                return null;
            }
        }

        //sets key vale pair in map, replace with old value if key exist already
        public void setData(int index, String data)
        {
            try
            {
                if (debugLevel >= CmonLogger.DEV_LEVEL)
                    cmonLogger.monitorDebugLog(className, MethodBase.GetCurrentMethod().Name, "Method Called. Index - " + index + " , Data - " + data);
                String datacheck;
                // Either branch leaves the map holding data under index, so a repeated index
                // overwrites the earlier value.
                if (dataMap.TryGetValue(index, out datacheck))
                    dataMap[index] = data;
                else
                    dataMap.Add(index, data);
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in setting data to Dictionary - " + e);
            }
        }

        //get data set using index from map
        public String getDataByIndex(int index)
        {
            try
            {
                String data = null;
                // When the index is absent, TryGetValue leaves data null, so callers get null for
                // missing keys.
                dataMap.TryGetValue(index, out data);
                return data;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in getting data from map - " + e);
                return null;
            }
        }
    }
}

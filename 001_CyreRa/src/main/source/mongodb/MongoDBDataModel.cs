/*
 * Holds one output row of metric values keyed by destination id and renders it as separated text.
 * The executor fills it in metric-list order through setData and reads earlier values back with
 * getDataByIndex when deriving later ones. It then calls printResult for the final line, which
 * looks each id up in the shared metric list to decide whether the value is published and how it
 * is scaled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyreRa.mongodb
{
    public class MongoDBDataModel
    {
        String className = "MongoDBDataModel";

        CmonLogger cmonLogger;

        String seperator = " ";

        int debugLevel;

        List<MongoDBMetricInfo> metricInfoList;

        /// <summary>
        /// Maps destination id to stored text; setting an id twice keeps the last value.
        /// </summary>
        Dictionary<int, string> dataMap;

        public MongoDBDataModel(String seperator, CmonLogger cmonLogger, List<MongoDBMetricInfo> metricInfoList, int debugLevel)
        {
            this.seperator = seperator;
            this.cmonLogger = cmonLogger;
            this.metricInfoList = metricInfoList;
            this.debugLevel = debugLevel;
            
            dataMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Returns "" for a negative index and null for an id never set, because TryGetValue clears
        /// the out value on a miss.
        /// </summary>
        public String getDataByIndex(int index)
        {
            try
            {
                if (index < 0)
                {
                    return "";
                }

                String data = "";

                dataMap.TryGetValue(index, out data);

                return data;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "getDataByIndex", "Exception in getting data at index [" + index + "] - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Failures here are only logged at debug level, and the row keeps what it held before.
        /// </summary>
        public void setData(int index, String data, String altVal)
        {
            String methodName = "setData";

            try
            {
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "Going to set data at index [" + index + "], data - " + data);
                }
                String tempData;

                // Empty text, or the word null (trimmed, any case), is replaced by altVal, which
                // is stored as given.
                if (data != null && data.Length > 0 && !data.Trim().Equals("null", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (dataMap.TryGetValue(index, out tempData))
                    {
                        dataMap[index] = data;
                    }
                    else
                    {
                        dataMap.Add(index, data);
                    }
                }
                else if (dataMap.TryGetValue(index, out tempData))
                {
                    dataMap[index] = altVal;
                }
                else
                {
                    dataMap.Add(index, altVal);
                }
            }
            catch (Exception exp)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Exception in setting data in map - " + exp);
            }
        }

        public String printResult()
        {
            String methodName = "printResult";

            try
            {
                StringBuilder result = new StringBuilder();
				String resultStr;
                
                // Visits ids 1 through the entry count in order, so columns follow destination ids
                // and only ids in that range are printed; for example, ids 1, 2 and 4 print only 1
                // and 2.
                for (int i = 1; i <= dataMap.Count; i++)
                {
                    String data = "";
					// An id with no entry leaves data null.
					dataMap.TryGetValue(i, out data);

                    if (data != null)
                    {
                        data = data.Trim();
                    }

                    if (metricInfoList != null)
                    {
                        foreach (MongoDBMetricInfo metricInfo in metricInfoList)
                        {
							// Only the first metric with this destination id is used; an
							// unpublished one leaves the id out of the row, separator included.
							if (metricInfo.getDestinationId() == i)
                            {
								if (!metricInfo.isPublishMetric())
                                {
									break;
                                }

                                // Scaling applies only to non-empty values that differ from the
                                // alternate value, and only for factors above 1. Division runs
                                // first: "2048" with divideBy 1024 becomes "2", and then
                                // multiplyBy 3 makes "6".
                                if (metricInfo.getDivideBy() > 1 && !data.Equals(metricInfo.getAlternateValue(), StringComparison.CurrentCultureIgnoreCase) && data.Length > 0)
                                {
                                    data = (double.Parse(data) / metricInfo.getDivideBy()).ToString();
                                }

                                if (metricInfo.getMultiplyBy() > 1 && !data.Equals(metricInfo.getAlternateValue(), StringComparison.CurrentCultureIgnoreCase) && data.Length > 0)
                                {
                                    data = (double.Parse(data) * metricInfo.getMultiplyBy()).ToString();
                                }
								
                                result.Append(data).Append(seperator);
								break;
                            }
                        }
                    }
                }
                
                resultStr = result.ToString();
                // With a comma separator the trailing comma is cut, so "5,7," becomes "5,7"; other
                // separators stay at the end. If nothing was appended the cut throws, and the
                // catch returns "".
                if(seperator.Equals(",", StringComparison.CurrentCultureIgnoreCase)){
                   resultStr = resultStr.Substring(0, resultStr.Length-1); 
                }
                
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "Data - " + resultStr);
                }
                return resultStr;
            }
            catch (Exception exp)
            {
                // A non-numeric value for a scaled metric or any other error yields an empty row,
                // never a partial one.
                cmonLogger.monitorErrorLog(className, methodName, "Exception  in generating output - "+exp);
                return "";
            }
        }
    }
}
